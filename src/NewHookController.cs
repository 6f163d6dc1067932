/*
 * Moves a hook by touch and carries grabbable objects with it. Dragging the toucher eases the hook
 * toward the finger, limited to a circle of radius _maxLenght around the park; once released, the
 * hook glides back to the park. When the hook's trigger meets a grabbable object during a drag or
 * push, the hook flies to that object, then parents it and makes it kinematic. Leaving that
 * object's trigger, or the object's collider being disabled, releases it. Touch callbacks, trigger
 * callbacks and Update coordinate through the shared flags and _connected.
 */
using UnityEngine;
using System;

public class NewHookController : MonoBehaviour {
	//Position in world space
	[SerializeField]
	private GameObject _park; // Park Position

	[SerializeField]
	private GameObject _toucher; // Toucher to slide hook

	[SerializeField]
	private GameObject[] _stuff; // Stuff to grab

	// Max length of the hook
	[SerializeField]
	private float _maxLenght = 1;

	[SerializeField]
	private float _maxOffset = 0.5f;

	[SerializeField]
	private float _bottomBound = 0.8f;

	[SerializeField]
	private float _bottomBoundOffset = 0.3f;

	// temporary offset for hook bound(tree crown shape)
	private float _tempBoundOffset = 0;

	// It shows hook has been fixed or not
	private bool _fixed = true; 

	// For Lerping hook
	private bool _touched  = false, _pushed = false, _inAction = false, _lenghtOver = false, _fingerFix = false;
	/// <summary>
	/// startTime, Length and _startPosition drive the glide back to the park and are reset whenever
	/// a drag ends or a grab finishes.
	/// </summary>
	private float startTime, Length, _Zztop;
	/// <summary>
	/// Non-null while the hook is flying to an object or carrying it.
	/// </summary>
	private GameObject _connected = null;
	private Vector3 _startPosition, _ActionstartPosition, _MLposition;

	// For action start to connected object
	private float ActionLength, ActionstartTime;
	private Collider _colliderForAction;
	// Use this for initialization
	void Start ()
	{
		transform.position = new Vector3(_park.transform.position.x, _park.transform.position.y, transform.position.z); // Hard fix for stupid bug
		_startPosition = gameObject.transform.position;
		_Zztop = _startPosition.z;
	}

	void OnEnable ()
	{
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_TouchUp += OnTouchUp;
		EasyTouch.On_TouchDown += OnTouchDown;

		startTime = Time.time;
		_startPosition = gameObject.transform.position;
		// Starts the glide back to the park as soon as the hook is enabled.
		Length = Vector3.Distance(_startPosition, _park.transform.position);
	}

	void OnDisable ()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchUp;
		EasyTouch.On_TouchDown -= OnTouchDown;	
	}
	
	void OnDestroy ()
	{
		// Removing a handler that is not subscribed does nothing, so repeating OnDisable's
		// removals here is harmless.
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchUp;
		EasyTouch.On_TouchDown -= OnTouchDown;
	}
	
	private void OnTouchStart (Gesture gesture)
	{
		// Only a touch on the toucher starts a drag; a touch on a grabbable object sets _pushed
		// instead, which lets OnTriggerEnter grab without a drag.
		if (gesture.pickObject == _toucher)
		{
			_touched = true;
			_fixed = false;
		}
		foreach (GameObject temp in _stuff)
			if (gesture.pickObject == temp)
		{
			_pushed = true;
		}
	}

	private void OnTouchDown (Gesture gesture)
	{
		Vector3 fixedPos = _park.transform.position, touchPoint = gesture.GetTouchToWordlPoint(transform.position.z, true), inputGoal = touchPoint;
		// Converting to Vector2 drops z, so reach is measured in x and y only.
		float distance = Vector2.Distance(touchPoint, _park.transform.position);
		if (_touched)
		{
			if (distance > _maxLenght) {
				// Clamps the goal onto the circle of radius _maxLenght around the park. Example:
				// park (0,0), touch (3,4), reach 1 gives a touch distance of 5 and goal (0.6,0.8).
				float touchDistance = Mathf.Sqrt (Mathf.Pow(touchPoint.x - fixedPos.x, 2) + Mathf.Pow(touchPoint.y - fixedPos.y, 2));
				inputGoal.x = fixedPos.x + _maxLenght * (touchPoint.x - fixedPos.x) / touchDistance;
				inputGoal.y = fixedPos.y + _maxLenght * (touchPoint.y - fixedPos.y) / touchDistance;
				}
			// Each touch-down event closes a fraction of the remaining gap, so the hook eases
			// toward the goal instead of snapping.
			transform.position = Vector3.Lerp(transform.position, inputGoal, Time.deltaTime * 2);
		}
	}

	private void OnTouchUp (Gesture gesture)
	{
		// Both flags clear on any touch end, whatever object was picked.
		_touched  = false; _pushed = false; 
		if (gesture.pickObject == _toucher)
		{
			// The glide back restarts its timing from the release point.
			startTime = Time.time;
			_startPosition = gameObject.transform.position;
			Length = Vector3.Distance (_startPosition, _park.transform.position);
		}
		foreach (GameObject temp in _stuff)
			if (gesture.pickObject == temp) 
		{
			// A grab started by a push keeps the object on its first release and only clears
			// _fingerFix; a later release on the object drops it.
			if (!_fingerFix) { 
				gesture.pickObject.transform.rigidbody.isKinematic = false;
				gesture.pickObject.transform.parent = null;
				_connected = null; 
			} else { _fingerFix = false; }
		}
	}

	void OnTriggerEnter (Collider collider)
	{
		if (collider.gameObject == _park) { _fixed = true; }
		foreach (GameObject temp in _stuff) 
			if (_touched || _pushed) 
		{
			if ( _connected == null && collider.gameObject == temp && _inAction == false) 
			{
				// Marks a push-started grab so the next touch-up on the object does not release
				// it.
				if (!_touched) { _fingerFix = true; }
				_pushed = false;
				
				_connected = temp; 
				_colliderForAction = collider;
				ActionstartTime = Time.time;
				_ActionstartPosition = gameObject.transform.position;
				// The target is 0.2 units above the collider center; this x/y distance turns the
				// flight speed into a lerp fraction.
				ActionLength = Vector2.Distance (_ActionstartPosition, collider.bounds.center + new Vector3(0, 0.2f));
				_inAction = true;
				
				// Kinematic during the flight so physics does not fight the scripted movement.
				gameObject.transform.rigidbody.isKinematic = true;
			}
		}
	}

	void OnTriggerExit (Collider collider)
	{
		if (collider.gameObject == _park) { _fixed = false; }
		// Leaving the carried object's trigger releases it and restores physics on both bodies.
		if (_connected != null && collider.gameObject == _connected) 
		{
			_connected.transform.parent = null;
			_connected.transform.rigidbody.isKinematic = false;
			_connected = null;
			_inAction = false;
			
			gameObject.transform.rigidbody.isKinematic = false;
		}
	}

	void OnTriggerStay (Collider collider)
	{

	}

	// Update is called once per frame
	void Update ()
	{
		// A disabled collider on the carried object is handled like a trigger exit.
		if (_connected != null && _connected.collider.enabled == false)
		{
			_connected.transform.parent = null;
			_connected.transform.rigidbody.isKinematic = false;
			_connected = null;
			_inAction = false;
			gameObject.transform.rigidbody.isKinematic = false;
		}
		if (_inAction && _connected == null) { _inAction = false; }

		Vector3 storedVelocity = gameObject.transform.rigidbody.velocity, storedCoordinate = gameObject.transform.position;
		if (!_inAction) 
		{ 
			// While not flying, the hook is kept at or below the park height and its fall speed is
			// capped at 0.5.
			if (gameObject.transform.position.y > _park.transform.position.y)
			{ gameObject.transform.position = new Vector3(storedCoordinate.x, _park.transform.position.y, storedCoordinate.z); }
			if (storedVelocity.y < -0.5f) 
			{ gameObject.transform.rigidbody.velocity = new Vector3(storedVelocity.x, -0.5f, storedVelocity.z); }
			if (_connected != null)
			{
				_tempBoundOffset = 0;
				// Extra clearance by object name; carrying "Room" with bounds height 1 and
				// _bottomBound 0.8 keeps the hook at y of at least 2.4.
				if (_connected.name == "Room") { _tempBoundOffset = 0.6f; }
				if (_connected.name == "Door") { _tempBoundOffset = 0.5f; }
				if (_connected.name == "Roof") { _tempBoundOffset = 0.6f; }
				if (gameObject.transform.position.y < _bottomBound + _connected.collider.bounds.size.y + _tempBoundOffset)
				{ gameObject.transform.position = new Vector3(storedCoordinate.x, _bottomBound + 
				                                              _connected.collider.bounds.size.y + _tempBoundOffset, storedCoordinate.z); }
			}
		}
		if (_connected != null && _inAction) 
		{
			float distaceToConnected = Vector2.Distance(gameObject.transform.position, _colliderForAction.bounds.center + new Vector3(0, 0.2f));
			// Within 0.1 units of the target, the flight ends and the object becomes a kinematic
			// child of the hook.
			if (distaceToConnected <=0.1) 
			{
				_inAction = false;
				gameObject.transform.rigidbody.isKinematic = false;
				_connected.transform.parent = gameObject.transform; 
				_connected.transform.rigidbody.isKinematic = true;
				// With no drag active, the glide back restarts here so the hook carries the object
				// to the park.
				if (!_touched)
				{
					_touched = false;
					startTime = Time.time;
					_startPosition = gameObject.transform.position;
					Length = Vector3.Distance (_startPosition, _park.transform.position);
				}
			}
		}
		if (_inAction && _connected != null) 
		{
			// Flight speed is 8 units per second; with ActionLength 2 the fraction reaches 1 after
			// 0.25 s, and Lerp clamps anything beyond. The target is recomputed each frame, so it
			// follows a moving object.
			float distanceCover = (Time.time - ActionstartTime) * 8;
			float fracJ = distanceCover / ActionLength;
			Vector3 current = _colliderForAction.bounds.center + new Vector3(0, 0.2f);
			current.z = storedCoordinate.z;
			transform.position = Vector3.Lerp(_ActionstartPosition, current, fracJ);
		}
		else if (!_touched && !_inAction)
		{
			// The fraction grows at 2 units per second over the original Length, but
			// _startPosition is reset to the current position every frame, so each step covers a
			// growing share of what remains.
			float distanceCover = (Time.time - startTime) * 2;
			float fracJ = distanceCover / Length;
			_startPosition = transform.position;
			Vector3 current = _park.transform.position;
			current.z = storedCoordinate.z;

			if (_startPosition.x < current.x - 0.2f)  
			{ 
				current.x = _startPosition.x + Math.Abs(current.x - _startPosition.x);
			}

			transform.position = _startPosition;
			transform.position = Vector3.Lerp(_startPosition, current, fracJ);
		}
	}
}
