/*
 * Drives an orthographic camera that moves only along x. It trails the player body, eases toward a
 * point named by a scene message, or follows a one-finger drag on a Scrollable object and is flung
 * on release. Every move raises the static OnMoveCamera with the offset from the start position,
 * which ParallaxLayout listens to. After a smoothed move, crossing the left or right bound cancels
 * coroutines and eases the camera back to that bound. Scene messages swap in temporary bounds and
 * switch the follow mode, and an FPS counter can be drawn.
 */
using System;
using System.Collections;
using UnityEngine;

public class Ortho2dCamera : MonoBehaviourCachedTransform {
    public delegate void CameraHandler(Vector3 delta);

	/// <summary>
	/// The screen height shows this many world units; GetPointPerMeter divides by it, so a 768 px
	/// screen gives 128 px per unit.
	/// </summary>
	public const float UnitsHeight	= 6.0f;

    /// <summary>
    /// Start scales _smoothSpeed by the ratio to this reference height: a 1536 px screen doubles
    /// it, so 0.1 becomes 0.2.
    /// </summary>
    public const float PixelsHeight = 768f;


    /// <summary>
    /// Doubles as the x speed below which FollowPlayer holds still and as the smooth time
    /// FollowPoint uses.
    /// </summary>
    private const float FollowMinSpeed = 0.1f;

    private const float Accuracy = 0.1f;

    /// <summary>
    /// Static, so subscribers hear every Ortho2dCamera instance; the argument is the camera
    /// position minus its position in Awake.
    /// </summary>
    public static event CameraHandler OnMoveCamera;

	[SerializeField] private bool _uniform = true;
	[SerializeField] private bool _2D = false;
	[SerializeField] private int  _targetFrameRate = 60;
	[SerializeField] private bool _showFPS = false;

	private GameObject[] _scrollableObjects;
	
	[SerializeField] private bool _lockedX;
	[SerializeField] private bool _lockedY = true;
	[SerializeField] private CameraBounds _bounds;
	[SerializeField] private bool _easyTouchObjectPicking = false;
	[SerializeField] private bool _OnMoveEveryFrame = false;
	
	[SerializeField] private bool _followPlayer = true;
	[SerializeField] private GameObject _playerBody;
	[SerializeField] private GameObject _playerBodyCollider;
	[SerializeField] private string _boundTurnOnMessageForCamera = "OnBoundsTurnOn";
	[SerializeField] private string _boundTurnOffMessageForCamera = "OnBoundsTurnOff";
	[SerializeField] private string _followPlayerMessage = "OnFollowPlayer";
	[SerializeField] private string _followPointMessage = "OnFollowPoint";

	[SerializeField] private float _smoothThreshold = 0.24F;
    [SerializeField] private float _timeToRemoveSmooth = 0.1f;
	
	private float _localTimeToRemoveSmooth;
	
	private Rigidbody2D _rigidbody2D;	private Rigidbody _rigidbody3D;
	
	private CameraBounds _tempBounds;        private bool _isDynamicBounds;
	/// <summary>
	/// Taken from Camera.main in Start. MoveCamera and SmoothMoveCamera force y and z back to these
	/// values, so this class only ever changes x.
	/// </summary>
	private float  _cameraPositionZ;         private float  _cameraPositionY;
	private Vector3 _startPosition;
	
	private bool _followPoint;               private Transform _pointTransform;
	

	[SerializeField] private bool _useScroll = true;
	[SerializeField] private float _smoothSpeed = 0.1f;
	[SerializeField] private float _magicDeltaTouch = 7.0f;
	
	private GameObject _touchedGameObject;
	
	private float  _pixelPerMeter;
	private Vector3 _anchorPosition = Vector3.zero;

    [SerializeField]
    private float MinVelForCamera = 2f;

    public bool UseOldSmoothDump = true;

    /// <summary>
    /// Scales FollowPlayer's smooth time. It decays from 1 toward 0 and is reset to 1 on a new
    /// touch or when the player reverses.
    /// </summary>
    private float _time = 1;
    private float _speedSign = 1;

    private Vector2 _touchStartPos;     // Record the position at the touch beginning.
	private Vector3 _cameraStartPos;    // Record the position of the camera at the touch beginning.
	
	private bool _scrolling;
	private bool _gestureComplete;
	private bool _returnToBounds;

	/// <summary>
	/// Half the screen width in world units, the inset OutOfBounds applies while temporary bounds
	/// are on.
	/// </summary>
	private float _halfScreenWidth;
    /// <summary>
    /// How far ahead of the player, along its direction of motion, the followed target sits.
    /// </summary>
    private float _delta;
    private bool _carReleasedByTouch;


    protected void Awake() {
		_localTimeToRemoveSmooth = _timeToRemoveSmooth;
		
		Application.targetFrameRate = _targetFrameRate;

		InitScrollableObjects();
		
        camera.orthographic = true;
		
		_startPosition = transform.position;
		if (_followPlayer) {
			var player = GameObject.FindGameObjectWithTag("Player");
			if(_playerBody != null){
				if(_playerBody.rigidbody != null || _playerBody.rigidbody2D != null){
					if (_2D) {
						_rigidbody2D = _playerBody.rigidbody2D;
					} else {
						_rigidbody3D = _playerBody.rigidbody;
					}
				}
				// A body without the rigidbody picked by _2D is not followed either.
				_followPlayer = _2D ? _rigidbody2D != null : _rigidbody3D != null;
			}
			else{
				_followPlayer = false;
			}
		}
	}
	
	private void InitScrollableObjects() {
		_scrollableObjects = GameObject.FindGameObjectsWithTag("Scrollable");
	}

    protected void Start()
    {
		// Must run before SetUniform, which divides by _pixelPerMeter.
		_pixelPerMeter = GetPointPerMeter();

        _smoothSpeed *= Screen.height / PixelsHeight;

		_cameraPositionZ = Camera.main.transform.position.z;
		_cameraPositionY = Camera.main.transform.position.y;

		if (_uniform) {
			SetUniform();
		}

        // Screen width in world units. For 1024x768 that is 8, and with a 1-unit-wide collider
        // _delta becomes 4 - 0.5 = 3.5, so the player's trailing side touches the screen edge.
        float convertedWidth = Screen.width * UnitsHeight / Screen.height;
		if (_playerBodyCollider != null) {
            if (_2D ? !_playerBodyCollider.collider2D : !_playerBodyCollider.collider) {
                _delta = 0.0f;
            }
            else {
                var pBody = _2D ? _playerBodyCollider.collider2D.bounds.size.x
                               : _playerBodyCollider.collider.bounds.size.x;
                _delta = convertedWidth / 2.0f - pBody / 2.0f;
            }
        } else {
            _delta = 0.0f;
        }

		_halfScreenWidth = Screen.width / 2.0f / _pixelPerMeter;
	}

	protected void LateUpdate() {
		if (_OnMoveEveryFrame && OnMoveCamera != null) { 
			OnMoveCamera(transform.position - _startPosition);
		}
		
		if (_followPlayer) {
			FollowPlayer();
		}
		
		if ( _followPoint && !_followPlayer) {
			FollowPoint();
		}
		
		CalculateFps();
	}

	public void OnEnable() {
		EasyTouch.On_TouchStart += ScrollTouchStart;
		EasyTouch.On_TouchDown += ScrollTouch;
		EasyTouch.On_TouchUp += ScrollTouchEnd;
        SceneMessenger.Instance.Subscribe(_boundTurnOnMessageForCamera, TurnOnTemporaryBounds);
        SceneMessenger.Instance.Subscribe(_boundTurnOffMessageForCamera, TurnOffTemporaryBounds);
        SceneMessenger.Instance.Subscribe(_followPlayerMessage, FollowPlayerSwitch);
        SceneMessenger.Instance.Subscribe(_followPointMessage, FollowPointSwitch);
	}

	public void OnDisable() {
		// OnDisable and OnDestroy remove the same handlers; removing a delegate that is not
		// subscribed does nothing, so running both has no extra effect.
		EasyTouch.On_TouchStart -= ScrollTouchStart;
		EasyTouch.On_TouchDown -= ScrollTouch;
		EasyTouch.On_TouchUp -= ScrollTouchEnd;
		
		SceneMessenger.Instance.Unsubscribe(this);
	}

	public void OnDestroy() {
		EasyTouch.On_TouchStart -= ScrollTouchStart;
		EasyTouch.On_TouchDown -= ScrollTouch;
		EasyTouch.On_TouchUp -= ScrollTouchEnd;
		
		SceneMessenger.Instance.Unsubscribe(this);
	}

	#region Scroll
	
	
	private void ScrollTouchStart(Gesture gesture){
		
		_time = 1;
		if(gesture.touchCount != 1){
			return;	
		}

        if (_carReleasedByTouch) _carReleasedByTouch = false;

		// Touches more than 2 units left of the left bound or right of the right bound are
		// ignored.
		if((gesture.GetTouchToWordlPoint(0) + new Vector3(2, 0, 0)).x < _bounds.Left.transform.position.x)
			return;

		if((gesture.GetTouchToWordlPoint(0) - new Vector3(2, 0, 0)).x > _bounds.Right.transform.position.x)
			return;

		StopAllCoroutines();

		if(_2D){
			// In 2D this picks the collider under the touch; in 3D it casts a 1000-unit ray
			// through the touch on pickable layers.
			var collider = Physics2D.OverlapPoint(gesture.GetTouchToWordlPoint(Camera.main.transform.position.z),
				EasyTouch.instance.pickableLayers);
			_touchedGameObject = collider != null ? collider.gameObject : null;
		}
		else{
			RaycastHit hit;
			if (Physics.Raycast(EasyTouch.GetCamera().ScreenPointToRay(new Vector3(gesture.position.x, gesture.position.y, 0)), out hit, 1000, EasyTouch.GetPickableLayer() )){
				_touchedGameObject = hit.transform.gameObject;
			}else{
				_scrolling = false;
			}
		}
		
		// Scrolling starts only when EasyTouch picked an object tagged Scrollable and the object
		// hit here is one of the cached Scrollable objects.
		if(gesture.pickObject == null || _touchedGameObject == null || _touchedGameObject.transform == null || gesture.pickObject.tag != "Scrollable"){
			return;
		}

		foreach (GameObject o in _scrollableObjects) {
			if (_touchedGameObject == o) {
				if (_useScroll){
					_scrolling = true;
					_cameraStartPos = transform.position;
					_touchStartPos = gesture.position;
				}
				
				break;
			}
		}
	}
	
	private void ScrollTouch(Gesture gesture){
		if (!_scrolling || camera != null && EasyTouch.GetCamera() != camera) return;
		if( gesture.touchCount == 1 && _scrolling){
			// Finger travel since the touch began, in world units: 256 px at 128 px per unit is 2
			// units.
			Vector2 touchDelta = (gesture.position - _touchStartPos) / _pixelPerMeter;
			
			// Check for bounds
			if((gesture.GetTouchToWordlPoint(0) + new Vector3(2, 0, 0)).x < _bounds.Left.transform.position.x)
				return;
			if((gesture.GetTouchToWordlPoint(0) - new Vector3(2, 0, 0)).x > _bounds.Right.transform.position.x)
				return;
			
			// Built from the camera's start position rather than its current one, so the camera
			// tracks the finger without drift, moving opposite to it.
			Vector3 calculatedCameraPosition = _cameraStartPos;
			
			if (!_lockedX){
                calculatedCameraPosition.x -= touchDelta.x;
            }

			if (!_lockedY){
				calculatedCameraPosition.y -= touchDelta.y;
			}
			MoveCamera(calculatedCameraPosition);
		}
	}
	
	private void ScrollTouchEnd(Gesture gesture){
        if (!_carReleasedByTouch)
            _carReleasedByTouch = true;

        if (!_scrolling) return;
		_scrolling = false;
		StartCoroutine(GestureComplete(gesture));
	}

	/// <summary>
	/// Moves the camera.
	/// </summary>
	/// <param name="position">Calculated position of the camera.</param>
	private void MoveCamera (Vector3 position) {
		_returnToBounds = false;

		// These offsets replace the target's y and z with the values recorded in Start.
		Vector3  cameraZ = new Vector3(0.0f, 0.0f, _cameraPositionZ - position.z);
		Vector3  cameraY = new Vector3(0.0f, _cameraPositionY - position.y, 0.0f);

		//Calculating new position
		transform.position = position;
		
		transform.position += cameraZ;
		transform.position += cameraY;

        if (OnMoveCamera != null) {
            OnMoveCamera(transform.position - _startPosition);
        }
	}
	
	/// <summary>
	/// Smooths the move camera.
	/// </summary>
	/// <param name="position">Target position.</param>
    /// <param name="smooth">Time in seconds to reach the target position.</param>
	private void SmoothMoveCamera (Vector3 position, float smooth = 0.18F) {
        // Smoothed moves do nothing during the first 3 seconds of play, so following and flings
        // wait until then.
        if (Time.time < 3.0f) return;

        // Velocity starts at zero on each call, so SmoothDamp treats every frame as a fresh start,
        // with smooth as its smooth time.
        Vector3 velocity = new Vector3();

		Vector3  pos = position;
		pos.y = _cameraPositionY;
		pos.z = _cameraPositionZ;

        if (UseOldSmoothDump)
        {
            transform.position = Vector3.SmoothDamp(transform.position, pos, ref velocity, smooth);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime);
        }

        if (OnMoveCamera != null) {
            OnMoveCamera(transform.position - _startPosition);
        }

        // Leaving the bounds cancels any fling and schedules StartSmooth. The IsInvoking check
        // keeps only one call pending, and StartSmooth comes back here, so easing repeats while
        // the camera is still outside.
        if (OutOfBounds()){
            StopAllCoroutines();

            if (!IsInvoking("StartSmooth")) {
                Invoke("StartSmooth", Time.deltaTime);
            }
        }
	}
	
	private void StartSmooth() {
        SmoothMoveCamera(_anchorPosition, _smoothSpeed);
	}

	/// <summary>
	/// Camera follows to the player if he goes forward.
	/// </summary>
	private void FollowPlayer() {
        var calculatedCameraPosition = _playerBody.transform.position;
        var xSpeed = _2D ? _rigidbody2D.velocity.x : _rigidbody3D.velocity.x;
        // Speeds up to FollowMinSpeed leave the camera where it is.
        if (Math.Abs(xSpeed) > FollowMinSpeed) {
            // The target leads the player by _delta in the direction it moves.
            calculatedCameraPosition.x += Math.Sign(xSpeed) * _delta;

            // _time falls by half per second and reaches 0 after 2 s of motion in one direction.
            _time -= Time.deltaTime / 2f;
            if (_time < 0) _time = 0;

            if (Mathf.Sign(xSpeed) != _speedSign) {
                _time = 1f;
            }

            float speed;
            if (Math.Abs(xSpeed) < MinVelForCamera) {
                speed = MinVelForCamera;
            } else {
                speed = xSpeed;
            }
            // Smooth time is _time / |speed|^1.5: at _time 1 and speed 4 it is 1/8 = 0.125 s. It
            // shrinks to 0 as _time decays, so the camera catches up fully.
            float dt = _time / (float)Math.Pow(Math.Abs(speed), 1.5);

            if (_carReleasedByTouch)
            {
                dt = _time / (float)Math.Pow(Math.Abs(speed), 1.5);
            }

            SmoothMoveCamera(calculatedCameraPosition, dt);

            _speedSign = Mathf.Sign(xSpeed);
        }
    }
	
	private void FollowPoint() {
		SmoothMoveCamera(_pointTransform.position, FollowMinSpeed);
	}

	private IEnumerator GestureComplete(Gesture gesture) {
		var toPosition = transform.position;
		
		// The fling extends the last frame's finger motion. A 20 px delta with _magicDeltaTouch 7
		// at 128 px per unit moves the target 140 / 128 ≈ 1.09 units, against the finger.
		toPosition.x -= gesture.deltaPosition.x * _magicDeltaTouch / _pixelPerMeter;
		
		var deltaX = float.MaxValue;
		// Steps once per frame until within Accuracy; a new touch or leaving the bounds ends it
		// through StopAllCoroutines.
		while (deltaX > Accuracy) {			
			SmoothMoveCamera(toPosition, _smoothSpeed);
			
			deltaX = Math.Abs(transform.position.x - toPosition.x);
			yield return null;
		}
	}

    private bool OutOfBounds()
    {
        var outOfBounds = false;

        // Temporary bounds inset the limit by half a screen, so the screen edge rather than the
        // centre stops at the bound. A right bound at x 20 with a 4-unit half width caps the
        // centre at 16.
        float fixDelta = _isDynamicBounds ? _halfScreenWidth : 0;

        if (_bounds.Right != null)
        {
            if (transform.position.x > _bounds.Right.transform.position.x - fixDelta)
            {
                _anchorPosition = _bounds.Right.transform.position;
                _anchorPosition.x -= fixDelta;
				
                outOfBounds = true;
                return outOfBounds;
            }
        }
        if (_bounds.Left != null)
        {
            if (transform.position.x < _bounds.Left.transform.position.x + fixDelta)
            {
                _anchorPosition = _bounds.Left.transform.position;
                _anchorPosition.x += fixDelta;
				
                outOfBounds = true;
            }
        }

        return outOfBounds;
    }

	/// <summary>
	/// Sets the orthographic size of the camera.
	/// </summary>
	private void SetUniform() {
		var halfPixelHeight = camera.pixelHeight / 2.0f;
		
		// With the camera filling the screen this is (Screen.height / 2) / (Screen.height / 6) =
		// 3, showing UnitsHeight units top to bottom.
		camera.orthographicSize = halfPixelHeight / _pixelPerMeter;
	}

	/// <summary>
	/// Gets the point per meter.
	/// </summary>
	/// <returns>The point per meter.</returns>
	protected float GetPointPerMeter() {
		return Screen.height / UnitsHeight;
	}

	private void TurnOnTemporaryBounds(SceneMessage message) {
		// Only a TemporaryBoundsController sender supplies bounds; any other sender leaves the
		// bounds unchanged.
		var messageSender = message.Sender as TemporaryBoundsController;

		if (messageSender == null) {
			Debug.LogWarning("Incorrect bounds");
			return;
		}

		// Saves the current bounds for TurnOffTemporaryBounds to restore, unless temporary bounds
		// are already on. Only Left and Right are replaced.
		if (!_isDynamicBounds) _tempBounds = new CameraBounds {
            Left   = _bounds.Left,
            Right  = _bounds.Right,
            Bottom = _bounds.Bottom,
            Top    = _bounds.Top
        };
		_bounds.Left = messageSender.LeftBound;
		_bounds.Right = messageSender.RightBound;
		_isDynamicBounds = true;
	}
	
	private void TurnOffTemporaryBounds(SceneMessage message) {
		_bounds = _tempBounds;
		_isDynamicBounds = false;
	}

	private void FollowPlayerSwitch(SceneMessage message) {
		if (_followPoint) {
			_followPoint = false;
		}
		// Only a player body whose rigidbody was cached can be followed.
		_followPlayer = _2D ? _rigidbody2D != null : _rigidbody3D != null;
	}

	private void FollowPointSwitch(SceneMessage message) {
		// The point comes from the message data, or else from the sender. If neither is a
		// Transform, the current follow mode is kept.
		_pointTransform = message.Data as Transform;

		if (_pointTransform == null) {
			_pointTransform = message.Sender as Transform;
		}
		
		if (_pointTransform == null) {
			Debug.LogWarning("Incorrect point transform");
			return;
		}

		if (_followPlayer) {
			_followPlayer = false;
		}
		
		_followPoint = true;
	}
	
	public void ActivateScroll() {
		_useScroll = true;
	}
	
	public void DeactivateScroll() {
		_useScroll = false;
	}
	
	#endregion Scroll

	#region FPS
	
	public float UpdateInterval = 0.5F;
	
	private float _accum;     // FPS accumulated over the interval
	private int   _frames;    // Frames drawn over the interval
	private float _timeleft;  // Left time for current interval
	
	private GUIText     _guiText;
	private GameObject  _fpsGameObject;
	private GUIStyle    _style;
	
	private Color _color;
	private float _fps;
	
	private Rect _startRect = new Rect(10, 10, 75, 50);
	
	private void CalculateFps() {
		
		_timeleft -= Time.deltaTime;
		// Each frame adds its own frame rate scaled by timeScale; 30 frames of 1/60 s each add 60,
		// so they average to 60 FPS.
		_accum += Time.timeScale / Time.deltaTime;
		++_frames;

		if (_timeleft > 0f) return;
	
		// Interval ended - update GUI text and start new interval
		_fps = _accum / _frames;
		if (_fps < 10)
			_color = Color.red;
		else 
			_color =  (_fps < 30) ? Color.yellow : Color.green;

		_timeleft = UpdateInterval;
		_accum = 0.0f;
		_frames = 0;
	}

	private void OnGUI() {
		if (!_showFPS) {
			return;
		}
		
		if (_style == null){
			_style = new GUIStyle(GUI.skin.label);
			_style.normal.textColor = Color.white;
			_style.alignment = TextAnchor.MiddleCenter;
		}
		
		GUI.color = _color;
		
		_startRect = GUI.Window(0, _startRect, ShowFPSWindow, string.Empty);
	}
	
	private void ShowFPSWindow(int windowId) {
		GUI.Label(new Rect(0,0,_startRect.width, _startRect.height), string.Format("FPS: {0:F2}", _fps), _style);
	}
	
	#endregion FPS
}
