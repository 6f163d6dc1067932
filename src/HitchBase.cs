/*
 * Couples a second rigidbody to this object when that body's designated trigger enters this
 * collider. MoveBody pulls the moved body here frame by frame, hands it back to physics and calls
 * CreateJoint, but a joint is made, linked and announced only while the parent rigidbody moves in
 * negative x. A scene message destroys the joint, and _isInTrigger with _isMoving keep one pull
 * running at a time.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HitchBase : MonoBehaviour
{
	public float MovementSpeed = 0.1f;

	protected bool _isInTrigger;

	[SerializeField]
	protected Rigidbody _baseRigidbody;

	[SerializeField]
	protected Rigidbody _movedRigidbody;

	[SerializeField]
	protected Collider _movedBodyTrigger;

	protected bool _isMoving;

	[SerializeField]
	private string _onConnectionMessage;

	[SerializeField]
	private bool _onlyFirstTimeMessage;

	private bool _messageWasSended;

	[SerializeField]
	private bool _fixedJoint;

	[SerializeField]
	private bool _noTimeForFuckingCinema;

	protected Joint _joint;

	[SerializeField]
	private string _destryJointMessage = "destroyHitchJoint";

	protected void OnEnable()
	{
		SceneMessenger.Instance.Subscribe(_destryJointMessage, Unjoint);
	}

	protected void OnDisable()
	{
		SceneMessenger.Instance.Unsubscribe(this);
	}

	protected void OnDestroy()
	{
		SceneMessenger.Instance.Unsubscribe(this);
	}

	protected virtual void OnTriggerEnter(Collider targetCollider)
	{
		if ((targetCollider == _movedBodyTrigger) && !_isInTrigger)
		{
			_isInTrigger = true;
			StartCoroutine("MoveBody");
		}
	}

	protected virtual void OnTriggerExit(Collider targetCollider)
	{
		// While a joint exists the body stays counted as inside, so no new pull starts until
		// Unjoint removes it; Unity's null check treats a destroyed joint as null.
		if (targetCollider == _movedBodyTrigger && _joint == null)
		{
			_isInTrigger = false;
		}
	}

	protected IEnumerator MoveBody()
	{
		// Both collider.transform and transform point to this object's transform.
		Transform anchorTarget = collider.transform;
		Transform anchorMovedObject = _movedBodyTrigger.transform;
		if (!_isMoving)
		{
			_isMoving = true;
			// Unless this flag is set, the moved body turns kinematic so physics does not fight
			// the scripted pull.
			if (!_noTimeForFuckingCinema)
			{
				_movedRigidbody.isKinematic = true;
			}
			Vector3 position = anchorMovedObject.position;
			float accuracy = MovementSpeed;
			// Each frame closes a MovementSpeed fraction of the gap, and the same value is the
			// stop tolerance: at 0.1 a 1-unit gap shrinks to 0.9, 0.81 and so on, ending after
			// about 22 frames.
			while (Mathf.Abs(anchorTarget.position.x - anchorMovedObject.position.x) > accuracy
				|| Mathf.Abs(anchorTarget.position.y - anchorMovedObject.position.y) > accuracy)
			{
				Vector3 newPosition = Vector3.Lerp(anchorMovedObject.position, anchorTarget.position, MovementSpeed);
				float tempZ = _movedRigidbody.transform.position.z;
				Vector3 delta = newPosition - position;
				_movedRigidbody.transform.position += delta;
				// Only x and y follow the pull; z is put back to its value from before the move.
				_movedRigidbody.transform.position = new Vector3(_movedRigidbody.transform.position.x, _movedRigidbody.transform.position.y, tempZ);
				position = _movedBodyTrigger.transform.position;
				yield return null;
			}
			Vector3 offset = anchorTarget.position - transform.position;
			_movedRigidbody.transform.position += offset;
			_movedRigidbody.isKinematic = false;
			CreateJoint();
			_isMoving = false;
			if (transform.parent.rigidbody.velocity.x < 0f)
			{
				if (_joint)
				{
					// CreateJoint leaves connectedBody unset, so the joint is linked to the moved
					// body here.
					_joint.connectedBody = _movedRigidbody;
				}
				if ((_onConnectionMessage != string.Empty) && !_messageWasSended)
				{
					SceneMessenger.Instance.Send(_onConnectionMessage, null);
					if (_onlyFirstTimeMessage)
					{
						// With the once flag set, this instance latches the message and never
						// sends it again.
						_messageWasSended = true;
					}
				}
			}
		}
	}

	protected virtual void CreateJoint()
	{
		if (transform.parent.rigidbody.velocity.x < 0f)
		{
			if (_fixedJoint)
			{
				_joint = _baseRigidbody.gameObject.AddComponent<FixedJoint>();
			}
			else
			{
				_joint = _baseRigidbody.gameObject.AddComponent<HingeJoint>();
				// Hinge anchors are fixed local-space offsets, with rotation about the z axis.
				_joint.anchor = new Vector3(-1.8f, -0.7f, -4.8f);
				_joint.connectedAnchor = new Vector3(-1.8f, -0.7f, -4.8f);
				_joint.axis = new Vector3(0.0f, 0.0f, 1.0f);
			}
		}
	}

	private void Unjoint(SceneMessage message)
	{
		Destroy(_joint);
	}
}
