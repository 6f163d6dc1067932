/*
 * Does the same pull-and-join in 2D physics: when the designated trigger enters this collider,
 * MoveBody pulls the moved body here kinematically. It then joins the moved body to the base body
 * with a distance or hinge joint and sends the connection message on every join. There is no
 * direction check, and a scene message destroys the joint.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class HitchBase2D : MonoBehaviour
{
	public float MovementSpeed = 0.1f;

	private bool _isInTrigger;

	[SerializeField]
	private Rigidbody2D _baseRigidbody;

	[SerializeField]
	private Rigidbody2D _movedRigidbody;

	[SerializeField]
	private Collider2D _movedBodyTrigger;

	private bool _isMoving;

	[SerializeField]
	private string _onConnectionMessage;

	[SerializeField]
	private bool _distanceJoint;

	private AnchoredJoint2D _joint;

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

	protected void OnTriggerEnter2D(Collider2D targetCollider)
	{
		if ((targetCollider == _movedBodyTrigger) && !_isInTrigger)
		{
			_isInTrigger = true;
			StartCoroutine("MoveBody");
		}
	}

	protected void OnTriggerExit2D(Collider2D targetCollider)
	{
		if (targetCollider == _movedBodyTrigger && _joint == null)
		{
			_isInTrigger = false;
		}
	}

	protected IEnumerator MoveBody()
	{
		Transform anchorTarget = collider2D.transform;
		Transform anchorMovedObject = _movedBodyTrigger.transform;
		if (!_isMoving)
		{
			_isMoving = true;
			_movedRigidbody.isKinematic = true;
			Vector3 position = anchorMovedObject.position;
			float accuracy = MovementSpeed;
			// Each frame moves a MovementSpeed fraction of the remaining gap and stops once both x
			// and y are within MovementSpeed.
			while (Mathf.Abs(anchorTarget.position.x - anchorMovedObject.position.x) > accuracy
				|| Mathf.Abs(anchorTarget.position.y - anchorMovedObject.position.y) > accuracy)
			{
				Vector3 newPosition = Vector3.Lerp(anchorMovedObject.position, anchorTarget.position, MovementSpeed);
				Vector3 delta = newPosition - position;
				// Here z is not restored, so the body moves by the full delta.
				_movedRigidbody.transform.position += delta;
				position = _movedBodyTrigger.transform.position;
				yield return null;
			}
			Vector3 offset = anchorTarget.position - transform.position;
			_movedRigidbody.transform.position += offset;
			_movedRigidbody.isKinematic = false;
			if (_distanceJoint)
			{
				_joint = _baseRigidbody.gameObject.AddComponent<DistanceJoint2D>();
				// Distance is the current x/y gap between the bodies' origins, so they are held as
				// they stand: bodies 3 units apart stay 3 apart.
				_baseRigidbody.GetComponent<DistanceJoint2D>().distance = Vector2.Distance(_baseRigidbody.transform.position, _movedRigidbody.transform.position);
				_joint.connectedAnchor = Vector2.zero;
				_joint.anchor = Vector2.zero;
			}
			else
			{
				_joint = _baseRigidbody.gameObject.AddComponent<HingeJoint2D>();
				// The anchor is the trigger's point in the base body's own space.
				_joint.anchor = _baseRigidbody.transform.InverseTransformPoint(_movedBodyTrigger.transform.position);
			}
			_joint.connectedBody = _movedRigidbody;
			_isMoving = false;
			// Sent on every connection whenever a message name is set.
			if (_onConnectionMessage != string.Empty)
			{
				SceneMessenger.Instance.Send(_onConnectionMessage, null);
			}
		}
	}

	private void Unjoint(SceneMessage message)
	{
		Destroy(_joint);
	}
}
