/*
 * Runs a car's engine from touch and keyboard input. Holding a finger on a car body part, or
 * holding the Left or Right button, cranks the starter: the body shakes and a starter clip loops,
 * and after _startTime seconds the engine runs. While it runs, Update shakes the body, turns a
 * horizontal drag into force and raises the audio pitch with speed. FixedUpdate caps 3D speed,
 * damps motion against the side being touched and raises direction events. Tapping _drowner stops
 * the engine. Door, brake and pitch messages change volume, drag and pitch, and each start or stop
 * is announced both by scene message and by a static event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class CarEngine : MonoBehaviour {

	[SerializeField] private bool _2D;
	/// <summary>
	/// True while the engine runs. It is set by the start sequence in StartingEngine or Update, and
	/// only StopEngine clears it.
	/// </summary>
	private bool _isWorked;

	[SerializeField]
	private float _startTime = 2f;
	[SerializeField]
	private float _engineVibrationPeriod = 0.15f;
	[SerializeField]
	private float _startingEngineVibrationPeriod = 0.15f;
	[SerializeField]
	private float _engineVibrationForce = 250f;
	[SerializeField]
	private float _startingEngineVibrationForce = 400f;
	[SerializeField]
	private float _startDeltaTime = 6000f;
	[SerializeField]
	private GameObject[] _carBody;
	[SerializeField]
	private GameObject _drowner;
	[SerializeField]
	public float _MaxSpeed = 12f;
	[SerializeField]
	private float _pinchModefer = 50f;
	[SerializeField]
	private float _restDrag = 1f;
	[SerializeField]
	private float _increaseSound = 0.3f;
	[SerializeField]
	private AudioClip _starterSound;
	[SerializeField]
	private AudioClip _engineStartSound;
	[SerializeField]
	private AudioClip _engineWorkSound;
	[SerializeField]
	private AudioClip _engineStopSound;
	[SerializeField]
	private AudioClip _starterStopSound;
	[SerializeField]
	private GameObject[] _untouchableObjects;

	public float _currentSpeed;

	[SerializeField]
	private GameObject _engineStarter;

	[SerializeField]
	private GameObject[] _controllButton;

	[SerializeField]
	private bool _noDragCollectionMoving;
	/// <summary>
	/// Screen points of a drag-move: where the press began (set in MakeCarKinematic) and where the
	/// finger is now (set in StartingEngine). Update turns their x difference into force.
	/// </summary>
	private Vector3 _carClickPoint;
	private Vector3 _carMovePoint;
	/// <summary>
	/// Set when a press begins on a "Player"-tagged object while drag-move is on; cleared when the
	/// touch is released.
	/// </summary>
	private bool _moveCar;
	public float _forceDebug;
	/// <summary>
	/// Seconds the Left or Right button has been held while the engine is off; reset on the first
	/// frame that neither is held.
	/// </summary>
	private float _keyTimer;

	[SerializeField]
	private float _breakCoeff = 10f;

	[SerializeField]
	private float _deadzone = 0.25f;
	[SerializeField]
	private float _gainzone = 0.5f;
	public float _force = 0.1f;

	[SerializeField]
	protected bool _isCarCanBeKinematic;
	[SerializeField]
	protected GameObject[] _objThatMakesCarKinematic;
	[SerializeField]
	private string _tagForObjectsThatMakesCarKinematic = "kinemObj";

	/// <summary>
	/// Original tag of each untouchable object, so its tag can be restored after it has been
	/// swapped to "Untouchable".
	/// </summary>
	private Dictionary<GameObject, string> _initTags = new Dictionary<GameObject, string>();
	/// <summary>
	/// False while a press on one of _objThatMakesCarKinematic holds the car; StartEngineFailure
	/// sets it back on release.
	/// </summary>
	protected bool _isCarCanMove = true;

	[SerializeField]
	private string _defaultPitchByMessage = "DefaultPitch";
	[SerializeField]
	private string _pitchByMessage = "WheelPitch";

	public string OnBrakeMessage = "brakeCar";
	public string OnUnBrakeMessage = "unBrakeCar";
	public string OnEngineStartMessage = "onEngineStart";
	public string OnEngineStopMessage = "onEngineStop";
	public delegate void EngineHandler();
	/// <summary>
	/// Static, so one subscription hears the starts and stops of every CarEngine instance.
	/// </summary>
	public static event EngineHandler OnEngineStart;
	public static event EngineHandler OnEngineStop;

	private Rigidbody _rigidbodyDrag;
	private Rigidbody2D _2DrigidbodyDrag;
	/// <summary>
	/// Drag read at Start; it is put back when the engine starts or when a brake is released.
	/// </summary>
	private float _rigidbodyInitDrag;

	[SerializeField]
	private UnityEvent _onBack = new UnityEvent();

	[SerializeField]
	private UnityEvent _onForward = new UnityEvent();

	[SerializeField]
	private UnityEvent _onSlow = new UnityEvent();

	/// <summary>
	/// _picked means the current touch began on a _carBody object; _startingTry (next line) means a
	/// crank is under way and the starter clip is looping.
	/// </summary>
	private bool _picked;
	private bool _startingTry;
	private float _rigidbodyMass;
	private float _normalPinch;

	/// <summary>
	/// Last touch-down gesture, which FixedUpdate reads for damping; it is null once the touch
	/// ends.
	/// </summary>
	private Gesture _gesture;
	private AudioSource _carAudioSourse;

	#region Circal Methods


	/// <summary>
	/// Finds the body that matches _2D, or adds one, and remembers its drag. Each
	/// _untouchableObjects entry must appear only once, because Dictionary.Add throws on a
	/// duplicate key.
	/// </summary>
	void Start () 
	{
		_engineStarter.SetActive (true);

		if(_2D)
		{
			if(rigidbody2D == null)
			{
				_2DrigidbodyDrag = gameObject.AddComponent<Rigidbody2D>();
			}
			else
			{
				_2DrigidbodyDrag = gameObject.GetComponent<Rigidbody2D>();
			}
			
			_rigidbodyInitDrag = _2DrigidbodyDrag.drag;
		}
		else
		{
			if(rigidbody == null)
			{
				_rigidbodyDrag = gameObject.AddComponent<Rigidbody>();
			}
			else
			{
				_rigidbodyDrag = gameObject.GetComponent<Rigidbody>();
			}

			_rigidbodyInitDrag = _rigidbodyDrag.drag;
		}

		// A volume of 0.25 is the base that door messages raise and lower by _increaseSound.
		gameObject.AddComponent<AudioSource> (); 
		_carAudioSourse = gameObject.GetComponent<AudioSource>();
		_carAudioSourse.volume = 0.25f;
		_carAudioSourse.rolloffMode = AudioRolloffMode.Linear;
		_carAudioSourse.priority = 1;
		_carAudioSourse.maxDistance = 10000f;

		foreach (GameObject untouchableObj in _untouchableObjects) 
		{
			_initTags.Add(untouchableObj, untouchableObj.tag);
			untouchableObj.tag = "Untouchable";
		}

		// _normalPinch keeps the inspector value, so PitchControll and DefaultPitch can switch
		// between that value and a fifteenth of it.
		_normalPinch = _pinchModefer;

		if(_isCarCanBeKinematic && _objThatMakesCarKinematic == null)
		{
			// Targets are gathered by tag here, once, and only when no list was assigned.
			_objThatMakesCarKinematic = GameObject.FindGameObjectsWithTag (_tagForObjectsThatMakesCarKinematic);
		}
	}
	
	/// <summary>
	/// StartingEngine compares actionTime with _startTime inside a single call, so it depends on
	/// touch-down being reported again and again during one touch. Touch-up ends a crank, and a tap
	/// stops the engine.
	/// </summary>
	protected void OnEnable()
	{
		EasyTouch.On_TouchDown += StartingEngine;
		EasyTouch.On_TouchUp += StartEngineFailure;
		EasyTouch.On_SimpleTap += StopEngine;
		EasyTouch.On_TouchStart += MakeCarKinematic;

		SceneMessenger.Instance.Subscribe("DoorNowOpen", DoorOpened);
		SceneMessenger.Instance.Subscribe("DoorNowClose", DoorClosed);

		SceneMessenger.Instance.Subscribe(_defaultPitchByMessage, DefaultPitch);
		SceneMessenger.Instance.Subscribe(_pitchByMessage, PitchControll);

		SceneMessenger.Instance.Subscribe(OnBrakeMessage, BrakeCar);
		SceneMessenger.Instance.Subscribe(OnUnBrakeMessage, UnBrakeCar);
	}

	protected void OnDisable()
	{
		EasyTouch.On_TouchDown -= StartingEngine;
		EasyTouch.On_TouchUp -= StartEngineFailure;
		EasyTouch.On_SimpleTap -= StopEngine;
		EasyTouch.On_TouchStart -= MakeCarKinematic;

		// Unsubscribe takes the whole instance; OnEnable subscribes every handler again.
		SceneMessenger.Instance.Unsubscribe(this);
	}

	protected void OnDestroy()
	{
		EasyTouch.On_TouchDown -= StartingEngine;
		EasyTouch.On_TouchUp -= StartEngineFailure;
		EasyTouch.On_SimpleTap -= StopEngine;
		EasyTouch.On_TouchStart -= MakeCarKinematic;

		SceneMessenger.Instance.Unsubscribe(this);
	}

	/// <summary>
	/// Runs as a touch begins. A press on a non-kinematic "Player"-tagged object starts
	/// drag-moving. A press on any _objThatMakesCarKinematic object halts the car: in 2D by zeroing
	/// its velocity, in 3D by freezing x position. StartEngineFailure undoes this on release.
	/// </summary>
	protected void MakeCarKinematic(Gesture gesture)
	{
		if(_noDragCollectionMoving && !(_2D ? _2DrigidbodyDrag.isKinematic : gameObject.rigidbody.isKinematic) && gesture.pickObject != null && gesture.pickObject.tag == "Player")
		{
			_moveCar = true;
			_carClickPoint = gesture.position;
		}

		if(_isCarCanBeKinematic && _objThatMakesCarKinematic != null)
		{
			foreach (var obj in _objThatMakesCarKinematic)
			{
				if (gesture.pickObject == obj)
				{
					if(_2D)
					{
						_2DrigidbodyDrag.velocity = new Vector2(0f, 0f);
					}
					else
					{
						gameObject.rigidbody.constraints = gameObject.rigidbody.constraints | RigidbodyConstraints.FreezePositionX;
					}
					_isCarCanMove = false;
					break;
				}
			}
		}
	}

	private void DoorOpened(SceneMessage message)
	{
		// The sender must implement IDoor, as DoorController does, or the cast throws. Only doors
		// flagged to affect the engine change the volume, and a matching close undoes an open:
		// 0.25 goes to 0.55 and back with _increaseSound 0.3.
		IDoor door = (IDoor)message.Sender;

		if(door.GetAffectsEngine())
		{
			_carAudioSourse.volume += _increaseSound;
		}
	}

	private void DoorClosed(SceneMessage message)
	{
		IDoor door = (IDoor)message.Sender;
		
		if(door.GetAffectsEngine())
		{
			_carAudioSourse.volume -= _increaseSound;
		}
	}

	#endregion

	#region Test Privat Methods

	/// <summary>
	/// Touch-up handler. It ends drag-moving and damping, aborts a crank that has not yet reached
	/// _startTime, and releases a car held by MakeCarKinematic.
	/// </summary>
	private void StartEngineFailure(Gesture gesture)
	{
		if(_noDragCollectionMoving)
		{
			_moveCar = false;
		}
		// The touch has ended, so FixedUpdate's damping stops with it.
		_gesture = null;

		if(!_isWorked && _startingTry)
		{
			// StopCoroutine by name ends every running StartingEngineVibration, including those
			// started on earlier calls.
			StopCoroutine("StartingEngineVibration");
			_startingTry = false;
			_picked = false;

			_carAudioSourse.clip = _starterStopSound;
			_carAudioSourse.loop = false;
			_carAudioSourse.Play();
		}

		if(!_isCarCanMove)
		{
			if(_2D)
			{
				_2DrigidbodyDrag.isKinematic = false;
			}
			else
			{
				// The AND keeps only the Z-position and X/Y-rotation freezes from the current
				// flags. This clears the FreezePositionX that MakeCarKinematic added, along with
				// any other flag outside that mask.
				gameObject.rigidbody.constraints = gameObject.rigidbody.constraints & (RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY);
			}
			_isCarCanMove = true;
		}
	}

	#endregion

	/// <summary>
	/// Touch-down handler. The body part must be hit within the first 0.02 s of the touch to count
	/// as picked. After that, each call while the engine is off starts another shake pulse, and
	/// once actionTime passes _startTime (2 s by default) the engine starts.
	/// </summary>
	private void StartingEngine(Gesture gesture)
	{
		if(_noDragCollectionMoving && gesture.pickObject != null && gesture.pickObject.tag == "Player")
		{
			_carMovePoint = gesture.position;
		}

		_gesture = gesture;
		if (gesture.actionTime < 0.02f)
		{
			foreach (GameObject obj in _carBody)
			{
				if (gesture.pickObject == obj)
				{
					_picked = true;
				}
			}

		}

		if (!_isWorked && _picked)
		{
			StartCoroutine("StartingEngineVibration");

			if (gesture.actionTime < 0.02f)
			{
				// Only the first call of a touch starts the looping starter clip and marks the
				// crank, so the clip is not restarted on every call.
				_startingTry = true;
				_carAudioSourse.clip = _starterSound;
				_carAudioSourse.loop = true;
				_carAudioSourse.Play();
			}

			if(gesture.actionTime > _startTime)
			{
				_engineStarter.SetActive(false);
				if(_2D)
				{
					_2DrigidbodyDrag.drag = _rigidbodyInitDrag;
				}
				else
				{
					_rigidbodyDrag.drag = _rigidbodyInitDrag;	
				}

				StopCoroutine("StartingEngineVibration");

				_isWorked = true;

				_startingTry = false;
				_picked = false;
				foreach (GameObject untouchablyObj in _untouchableObjects)
				{
					untouchablyObj.tag = _initTags[untouchablyObj];
				}

				// The start clip plays once over the source, and the looping work clip is
				// scheduled to begin 0.01 s before the start clip ends. _engineStartSound must be
				// assigned, because its length is read.
				_carAudioSourse.clip = _engineWorkSound;
				_carAudioSourse.loop = true;
				_carAudioSourse.PlayOneShot(_engineStartSound);
				_carAudioSourse.PlayDelayed(_engineStartSound.length - 0.01f);

				// Listeners are told of the start twice: once by scene message and once by the
				// static event.
				SceneMessenger.Instance.Send(OnEngineStartMessage, this);
				if (OnEngineStart != null)
				{
					OnEngineStart();
				}
			}
		} 
	}

	/// <summary>
	/// Tap handler: only a tap on _drowner while the engine runs stops it. The body then gets
	/// _restDrag rather than its initial drag, and the starter object reappears so a new crank can
	/// begin.
	/// </summary>
	private void StopEngine(Gesture gesture)
	{
		if (gesture.pickObject != null && _isWorked && gesture.pickObject == _drowner)
		{
			_isWorked = false;
			foreach (GameObject untouchablyObj in _untouchableObjects)
			{
				untouchablyObj.tag = "Untouchable";
			}
			// Ends the EngineVibration pulses that Update starts each frame.
			StopCoroutine("EngineVibration");

			_carAudioSourse.loop = false;
			_carAudioSourse.Stop();
			_carAudioSourse.clip = _engineStopSound;
			_carAudioSourse.Play();

			if(_2D)
			{
				_2DrigidbodyDrag.drag = _restDrag;
			}
			else
			{
				_rigidbodyDrag.drag = _restDrag;
			}

			_engineStarter.SetActive(true);

			SceneMessenger.Instance.Send(OnEngineStopMessage, this);
			if (OnEngineStop != null)
			{
				OnEngineStop();
			}
		}
	}

	#region Tests Messages

	/// <summary>
	/// Brake message: sets drag to 100 and the untouchable tags, whether or not the engine is
	/// running.
	/// </summary>
	private void BrakeCar(SceneMessage message)
	{
		foreach (GameObject untouchablyObj in _untouchableObjects)
		{
			untouchablyObj.tag = "Untouchable";
		}
		if(_2D)
		{
			_2DrigidbodyDrag.drag = 100f;
		}
		else
		{
			_rigidbodyDrag.drag = 100f;
		}
	}

	private void UnBrakeCar(SceneMessage message)
	{
		// While the starter is shown the engine is off, so the brake stays on until the engine
		// starts, and the start restores drag itself.
		if(_engineStarter.activeSelf)
		{
			return;
		}

		foreach (GameObject untouchablyObj in _untouchableObjects)
		{
			untouchablyObj.tag = _initTags[untouchablyObj];
		}

		if(_2D)
		{
			_2DrigidbodyDrag.drag = _rigidbodyInitDrag;
		}
		else
		{
			_rigidbodyDrag.drag = _rigidbodyInitDrag;
		}
	}

	#endregion

	/// <summary>
	/// One shake pulse: after one period it pushes up by the force, then after another period it
	/// pushes down by the same amount, so a completed pulse nets zero vertical force. Update starts
	/// one every frame while the engine runs, so pulses overlap.
	/// </summary>
	private IEnumerator EngineVibration() 
	{
		yield return new WaitForSeconds(_engineVibrationPeriod);
		if (rigidbody != null || rigidbody2D != null) 
		{
			if(_2D)
			{
				_2DrigidbodyDrag.AddForce(new Vector2(0f, _engineVibrationForce));
			}	
			else
			{
				_rigidbodyDrag.AddForce(0, _engineVibrationForce, 0);
			}
		}

		yield return new WaitForSeconds(_engineVibrationPeriod);
		if (rigidbody != null || rigidbody2D != null) 
		{
			if(_2D)
			{
				_2DrigidbodyDrag.AddForce(new Vector2(0f, -_engineVibrationForce)); 
			}	
			else
			{
				_rigidbodyDrag.AddForce(0, -_engineVibrationForce, 0);
			}
		}
	}

	/// <summary>
	/// The same two-step pulse using the starting force and period, started on each crank call or
	/// crank frame.
	/// </summary>
	private IEnumerator StartingEngineVibration() 
	{
		yield return new WaitForSeconds(_startingEngineVibrationPeriod);
		if (rigidbody != null || rigidbody2D != null) 
		{
			if(_2D)
			{
				_2DrigidbodyDrag.AddForce(new Vector2(0f, _startingEngineVibrationForce));
			}	
			else
			{
				_rigidbodyDrag.AddForce(0, _startingEngineVibrationForce, 0);
			}
		}
		
		yield return new WaitForSeconds(_startingEngineVibrationPeriod);
		if (rigidbody != null || rigidbody2D != null) 
		{
			if(_2D)
			{
				_2DrigidbodyDrag.AddForce(new Vector2(0f, -_startingEngineVibrationForce));   
			}	
			else 
			{
				_rigidbodyDrag.AddForce(0, -_startingEngineVibrationForce, 0);
			}
		}
	}

	private void PitchControll(SceneMessage message)
	{
		// With the default of 50 the divisor becomes about 3.33, so after a wheel-pitch message
		// the pitch rises fifteen times faster with speed.
		_pinchModefer = _normalPinch / 15;
	}
	
	private void DefaultPitch(SceneMessage message)
	{
		_pinchModefer = _normalPinch;
	}

	/// <summary>
	/// Physics step; it acts only on a 3D body with the engine running.
	/// </summary>
	private void FixedUpdate()
	{
		// The speed cap, the touch damping and the speed events act on the 3D body.
		if(!_isWorked || _2D)
			return;

		if (_MaxSpeed > 0f && !gameObject.rigidbody.isKinematic)
		{
			// Clamps speed while keeping direction: a velocity of (15, 0, 0) with _MaxSpeed 12
			// becomes (12, 0, 0).
			if (gameObject.rigidbody.velocity.magnitude > _MaxSpeed )
			{
				gameObject.rigidbody.velocity = gameObject.rigidbody.velocity.normalized * _MaxSpeed;
			}

			if (gameObject.rigidbody.velocity.magnitude < -_MaxSpeed )
			{
				gameObject.rigidbody.velocity = gameObject.rigidbody.velocity.normalized * - _MaxSpeed;
			}
		}

		// Damping applies only while a finger is held on something not tagged "Controll" and
		// neither the Left nor the Right button is down.
		if (_gesture != null && _gesture.pickObject != null && _gesture.pickObject.tag != "Controll" && !Input.GetButton("Left") && !Input.GetButton("Right"))
		{
			// When the car moves away from the touched side (moving left with the touch to its
			// right, or the reverse), each step removes 1/_breakCoeff of the x velocity. With
			// _breakCoeff 10, -5 becomes -4.5, then -4.05.
			if(rigidbody.velocity.x < 0f)
			{
				if(_gesture.GetTouchToWordlPoint(0f).x - transform.position.x > 0f)
				{
					rigidbody.AddForce(-rigidbody.velocity.x / _breakCoeff, 0f, 0f, ForceMode.VelocityChange);
				}
			}

			if(rigidbody.velocity.x > 0f)
			{
				if(_gesture.GetTouchToWordlPoint(0f).x - transform.position.x < 0f)
				{
					rigidbody.AddForce(-rigidbody.velocity.x / _breakCoeff, 0f, 0f, ForceMode.VelocityChange);
				}
			}
		}

		// Exactly one of the three events fires every physics step; x velocity between -1 and 1
		// counts as slow.
		_currentSpeed = transform.rigidbody.velocity.magnitude;
		if(rigidbody.velocity.x < -1f)
		{
			_onBack.Invoke();
		}
		else if(rigidbody.velocity.x > 1f)
		{
			_onForward.Invoke();
		}
		else
		{
			_onSlow.Invoke();
		}
	}

	/// <summary>
	/// Keyboard cranking mirrors StartingEngine, with _keyTimer in place of actionTime. A touch
	/// crank (_picked) keeps this branch from running.
	/// </summary>
	void Update()
	{
		if (!_isWorked && !_picked && (Input.GetButton("Left") || Input.GetButton("Right")))
		{
				_keyTimer += Time.deltaTime;
				StartCoroutine("StartingEngineVibration");
				
				// The starter clip plays only if the first frame's deltaTime is under 0.02 s. At
				// 60 fps (about 0.0167 s) it plays; at 30 fps (about 0.033 s) neither the clip nor
				// _startingTry is set.
				if (_keyTimer < 0.02f)
					{
					_startingTry = true;
					_carAudioSourse.clip = _starterSound;
					_carAudioSourse.loop = true;
					_carAudioSourse.Play();
					}

				if (_keyTimer > _startTime)
					{
						_engineStarter.SetActive(false);
						if(_2D)
						{
							_2DrigidbodyDrag.drag = _rigidbodyInitDrag;
						}
						else
						{
							_rigidbodyDrag.drag = _rigidbodyInitDrag;	
						}

						StopCoroutine("StartingEngineVibration");

						_isWorked = true;

						_startingTry = false;
						_picked = false;
						foreach (GameObject untouchablyObj in _untouchableObjects)
							{
								untouchablyObj.tag = _initTags[untouchablyObj];
							}

						_carAudioSourse.clip = _engineWorkSound;
						_carAudioSourse.loop = true;
						_carAudioSourse.PlayOneShot(_engineStartSound);
						_carAudioSourse.PlayDelayed(_engineStartSound.length - 0.01f);

						SceneMessenger.Instance.Send(OnEngineStartMessage, this);
						if (OnEngineStart != null)
						{
							OnEngineStart();
						}
					}
		}
		else
		{
		// Runs on every frame that no button is held, so the next press starts the timer from
		// zero.
		_keyTimer = 0f;
		// A crank by touch (_picked) is ended by StartEngineFailure when the touch is released.
		if (!_isWorked && _startingTry && !_picked)
			{
				StopCoroutine("StartingEngineVibration");
				_startingTry = false;

				_carAudioSourse.clip = _starterStopSound;
				_carAudioSourse.loop = false;
				_carAudioSourse.Play();
			}
		}

		// While the engine runs, every frame applies drag-move force, starts a new shake pulse and
		// sets the pitch from speed.
		if(_isWorked)
		{
			if(_noDragCollectionMoving && _moveCar)
			{
				float force = 0f;
				// Force grows with drag distance over _gainzone and is capped at ±_force: with
				// _force 0.1 and _gainzone 0.5, a 0.5 offset gives 0.01. Inside the deadzone it is 0.
				if(_carMovePoint.x > _carClickPoint.x - _deadzone && _carMovePoint.x < _carClickPoint.x + _deadzone)
				{
					force = 0f;
				}
				else if(_carMovePoint.x < _carClickPoint.x)
				{
					force = -_force * (Mathf.Abs(_carClickPoint.x - _carMovePoint.x) / _gainzone) / 10;
				}
				if(_carMovePoint.x > _carClickPoint.x)
				{
					force = _force * (Mathf.Abs(_carClickPoint.x - _carMovePoint.x) / _gainzone) / 10;
				}
				// _forceDebug shows the force before the ±_force clamp.
				_forceDebug = force;
				if(force < -_force)
				{
					force = -_force;
				}
				if(force > _force)
				{
					force = _force;
				}

				// Both paths change velocity directly and ignore mass: in 2D by adding to
				// velocity, in 3D with VelocityChange.
				if(_2D)
				{
					_2DrigidbodyDrag.velocity += new Vector2(force, 0f);
				}
				else
				{
					rigidbody.AddForce(force, 0f, 0f, ForceMode.VelocityChange);
				}
			}

			StartCoroutine("EngineVibration");

			AudioClip audioClip;
			// Pitch grows with horizontal speed: an x speed of 10 with _pinchModefer 50 gives a
			// pitch of 1.2.
			if(_2D)
			{
				audioClip = _engineWorkSound;
				_carAudioSourse.clip = audioClip;
				if(audioClip)
				{
					_carAudioSourse.pitch = 1 + Mathf.Abs(_2DrigidbodyDrag.velocity.x) / _pinchModefer;
				}
			}
			else
			{
				audioClip = _engineWorkSound;
				_carAudioSourse.clip = audioClip;
				if(audioClip)
				{
					_carAudioSourse.pitch = 1 + Mathf.Abs(_rigidbodyDrag.velocity.x) / _pinchModefer;
				}
			}
		}
	}
}
