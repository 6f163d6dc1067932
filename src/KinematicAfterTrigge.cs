/*
 * When the assigned trigger collider enters, the object becomes kinematic, moves to layer zMoved
 * and records its start pose; each later frame it glides toward the target object's position and
 * rotation.
 */
using UnityEngine;

public class KinematicAfterTrigge : MonoBehaviour {

	[SerializeField]private Collider _trigger;
	[SerializeField]private GameObject _positionTrigger;

	private bool _isTouched;
	private float startTime;
	private float Length;

	private Vector3 _startPosition;
	private Quaternion _startRotation;
	private Vector3 _endPosition;

	[SerializeField] public float speed = 1.0F;

	void Start () {
	
	}

	void Update () {
		if (gameObject.rigidbody.isKinematic && gameObject.transform.position != _endPosition) {
			
			// Elapsed seconds times 100 times speed: with speed 1 after 0.5 s that is 50 units, so
			// over a Length of 100 the fraction is 0.5.
			float distCovered = ((Time.time - startTime) * 100f) * speed;
			float fracJourney = distCovered / Length;
			transform.position = Vector3.Lerp (_startPosition, _endPosition, fracJourney);
			// The rotation target is read live each frame, unlike the end position fixed at entry.
			transform.rotation = Quaternion.Lerp (_startRotation, _positionTrigger.transform.rotation, fracJourney);
			Debug.Log ("Moving...");
		}	
	}

	void OnTriggerEnter(Collider collider){
		if (collider == _trigger) {
			gameObject.layer = LayerMask.NameToLayer("zMoved");
			gameObject.rigidbody.isKinematic = true;
			_endPosition = _positionTrigger.transform.position;
			_startPosition = gameObject.transform.position;
			_startRotation = gameObject.transform.rotation;
			startTime = Time.time;
			Length = Vector3.Distance (_startPosition, _endPosition);
		}
	}
}
