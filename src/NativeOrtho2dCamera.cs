/*
 * Drives an orthographic camera that follows a player body horizontally, follows a given transform
 * on request, or scrolls when a one-finger drag starts on an object tagged "Scrollable". EasyTouch
 * handlers carry a drag: touch start picks the touched object and decides whether scrolling
 * begins, touch down shifts the camera by the finger's delta in world units, and touch up starts a
 * coroutine that glides back inside the bounds or carries the drag on. MoveCamera and
 * SmoothMoveCamera pin y and z to values captured in Start and report the offset from the Awake
 * position through OnMoveCamera. Scene messages swap temporary left and right bounds and switch
 * between following the player and following a point. Frame rate is measured every frame and can
 * be drawn in a small window.
 */
using System;
using System.Collections;
using UnityEngine;

public class NativeOrtho2dCamera : MonoBehaviourCachedTransform
{
    /// <summary>
    /// World units visible vertically. For a 768-pixel-high screen GetPointPerMeter gives 768 / 6 =
    /// 128 pixels per unit.
    /// </summary>
    public const float UnitsHeight = 6f;
    /// <summary>
    /// Reference screen height for scaling _smoothSpeed: on a 1536-pixel screen, 0.1 becomes 0.1 *
    /// 2 = 0.2.
    /// </summary>
    public const float PixelsHeight = 768f;
    /// <summary>
    /// Below this horizontal player speed the camera stops following the player; above it
    /// MoveCamera ignores drags.
    /// </summary>
    private const float FollowMinSpeed = 0.2f;
    /// <summary>
    /// Distance in x at which the GestureComplete glides count as arrived.
    /// </summary>
    private const float Accuracy = 0.1f;

    /// <summary>
    /// Receives the camera's offset from its position at Awake.
    /// </summary>
    public delegate void CameraHandler(Vector3 delta);

    public static event CameraHandler OnMoveCamera;

    [SerializeField]
    private bool _uniform = true;

    [SerializeField]
    private int _targetFrameRate = 60;

    [SerializeField]
    private bool _2D;

    [SerializeField]
    private bool _showFPS;

    /// <summary>
    /// Set by OutOfBounds to the crossed bound's position, moved inward by the margin, as the
    /// target of the return glide.
    /// </summary>
    private Vector3 _anchorPosition = Vector3.zero;

    private float _time = 1f;

    private float _speedSign = 1f;

    private GameObject[] _scrollableObjects;

    [SerializeField]
    private bool _lockedX;

    [SerializeField]
    private bool _lockedY = true;

    [SerializeField]
    private CameraBounds _bounds;

    [SerializeField]
    private bool _followPlayer = true;

    [SerializeField]
    private bool _easyTouchObjectPicking;

    [SerializeField]
    private bool _followingPlayerIfTouchOver;

    [SerializeField]
    private GameObject _playerBody;

    [SerializeField]
    private GameObject _playerBodyCollider;

    [SerializeField]
    private string _boundTurnOnMessageForCamera = "OnBoundsTurnOn";

    [SerializeField]
    private string _boundTurnOffMessageForCamera = "OnBoundsTurnOff";

    [SerializeField]
    private string _followPlayerMessage = "OnFollowPlayer";

    [SerializeField]
    private string _followPointMessage = "OnFollowPoint";

    [SerializeField]
    private float _smoothThreshold = 0.24f;

    [SerializeField]
    private float _timeToRemoveSmooth = 0.1f;

    private float _localTimeToRemoveSmooth;

    private Rigidbody2D _rigidbody2D;

    private Rigidbody _rigidbody3D;

    private CameraBounds _tempBounds;

    /// <summary>
    /// True while temporary bounds replace Left and Right; OutOfBounds then keeps the camera centre
    /// half a screen inside them.
    /// </summary>
    private bool _isDynamicBounds;

    private float _cameraPositionZ;

    private float _cameraPositionY;

    private Vector3 _startPosition;

    private bool _touchedNoFollowObject;

    private bool _followPoint;

    private Transform _pointTransform;

    private GameObject _touchedGameObject;

    private float _pixelPerMeter;

    private bool _scrolling;

    [SerializeField]
    private bool _useScroll = true;

    [SerializeField]
    private float _smoothSpeed = 0.1f;

    private bool _gestureComplete;

    private float _halfScreenWidth;

    private float _delta;

    private bool _carReleasedByTouch;

    /// <summary>
    /// Player x velocity from the last FollowPlayer call; it is only refreshed while the player is
    /// followed.
    /// </summary>
    private float velocity;

    public float UpdateInterval = 0.5f;

    private float _accum;

    private int _frames;

    private float _timeleft;

    private Rect _startRect = new Rect(10f, 10f, 75f, 50f);

    private GUIText _guiText;

    private GameObject _fpsGameObject;

    private GUIStyle _style;

    private Color _color;

    private float _fps;

    /// <summary>
    /// Multiplier on the last drag delta, giving how far the camera keeps moving after release.
    /// </summary>
    [SerializeField]
    private float _magicDeltaTouch = 7f;

    protected void Awake()
    {
        _localTimeToRemoveSmooth = _timeToRemoveSmooth;
        Application.targetFrameRate = _targetFrameRate;
        InitScrollableObjects();
        // Forced on here because SetUniform only sets orthographicSize.
        camera.orthographic = true;
        // Baseline for every offset passed to OnMoveCamera.
        _startPosition = transform.position;
        // When no player body, or none with the rigidbody picked by _2D, is assigned, following is
        // switched off. Only that one rigidbody is cached.
        if (_followPlayer) {
            if (_playerBody == null) {
                _followPlayer = false;
                return;
            }
            // A body carrying only the rigidbody type not chosen by _2D turns following off.
            if (_playerBody.rigidbody != null || _playerBody.rigidbody2D != null) {
                if (_2D) {
                    _rigidbody2D = _playerBody.rigidbody2D;
                    _followPlayer = _rigidbody2D != null;
                    return;
                }
                _rigidbody3D = _playerBody.rigidbody;
                _followPlayer = _rigidbody3D != null;
                return;
            }
            _followPlayer = false;
        }
    }

    private void InitScrollableObjects()
    {
        _scrollableObjects = GameObject.FindGameObjectsWithTag("Scrollable");
    }

    protected void Start()
    {
        // Must run first: SetUniform and _halfScreenWidth both divide by this.
        _pixelPerMeter = GetPointPerMeter();
        _smoothSpeed *= Screen.height / PixelsHeight;
        // Read from Camera.main, not this component's camera; later moves pin y and z to these
        // values.
        _cameraPositionZ = Camera.main.transform.position.z;
        _cameraPositionY = Camera.main.transform.position.y;
        if (_uniform) {
            SetUniform();
        }
        // Visible width in units, e.g. 1024x768 gives 1024 * 6 / 768 = 8; with a body 2 wide,
        // _delta = 4 - 1 = 3.
        float viewWidth = Screen.width * UnitsHeight / Screen.height;
        if (_playerBodyCollider != null) {
            float bodyWidth = _2D ? _playerBodyCollider.collider2D.bounds.size.x : _playerBodyCollider.collider.bounds.size.x;
            _delta = viewWidth / 2f - bodyWidth / 2f;
        }
        else {
            _delta = 0f;
        }
        // Half the screen in units, e.g. 1024 / 2 / 128 = 4.
        _halfScreenWidth = Screen.width / 2f / _pixelPerMeter;
    }

    protected void Update()
    {
        if (_followPlayer) {
            FollowPlayer();
        }
        // The switch handlers keep the two modes exclusive; this check also makes player following
        // win.
        if (_followPoint && !_followPlayer) {
            FollowPoint();
        }
        CalculateFps();
    }

    public void OnEnable()
    {
        // Every handler added here is removed in both OnDisable and OnDestroy; removing an absent
        // delegate is a no-op, so the double removal is harmless.
        EasyTouch.On_TouchStart += ScrollTouchStart;
        EasyTouch.On_TouchDown += ScrollTouch;
        EasyTouch.On_TouchUp += ScrollTouchEnd;
        SceneMessenger.Instance.Subscribe(_boundTurnOnMessageForCamera, TurnOnTemporaryBounds);
        SceneMessenger.Instance.Subscribe(_boundTurnOffMessageForCamera, TurnOffTemporaryBounds);
        SceneMessenger.Instance.Subscribe(_followPlayerMessage, FollowPlayerSwitch);
        SceneMessenger.Instance.Subscribe(_followPointMessage, FollowPointSwitch);
    }

    public void OnDisable()
    {
        EasyTouch.On_TouchStart -= ScrollTouchStart;
        EasyTouch.On_TouchDown -= ScrollTouch;
        EasyTouch.On_TouchUp -= ScrollTouchEnd;
        SceneMessenger.Instance.Unsubscribe(this);
    }

    public void OnDestroy()
    {
        EasyTouch.On_TouchStart -= ScrollTouchStart;
        EasyTouch.On_TouchDown -= ScrollTouch;
        EasyTouch.On_TouchUp -= ScrollTouchEnd;
        SceneMessenger.Instance.Unsubscribe(this);
    }

    private void ScrollTouchStart(Gesture gesture)
    {
        _time = 1f;
        // Multi-touch never starts a scroll or stops the glide.
        if (gesture.touchCount != 1) {
            return;
        }
        if (_carReleasedByTouch) {
            _carReleasedByTouch = false;
        }
        // Stops a glide left over from the previous release so it does not fight the new drag.
        StopAllCoroutines();
        if (_2D) {
            // Picks the collider under the touch on EasyTouch's pickable layers; with no hit the
            // touched object is cleared.
            Collider2D touchedCollider = Physics2D.OverlapPoint(gesture.GetTouchToWordlPoint(Camera.main.transform.position.z), EasyTouch.instance.pickableLayers);
            _touchedGameObject = touchedCollider != null ? touchedCollider.gameObject : null;
        }
        else {
            RaycastHit hit;
            Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(gesture.position.x, gesture.position.y, 0f)), out hit, 1000f, EasyTouch.GetPickableLayer());
            if (hit.transform != null) {
                _touchedGameObject = hit.transform.gameObject;
            }
        }
        if (_touchedGameObject == null) {
            return;
        }
        // Only objects with a Rigidbody2D change this flag: it becomes true for anything other
        // than the player body unless _followingPlayerIfTouchOver is set.
        if (_touchedGameObject.rigidbody2D != null) {
            if (!_followingPlayerIfTouchOver && _touchedGameObject != _playerBody) {
                _touchedNoFollowObject = true;
            }
            else {
                _touchedNoFollowObject = false;
            }
        }
        // Scrolling begins only if EasyTouch's picked object is tagged Scrollable and the touched
        // object is among those found in Awake; objects tagged later are not in the array.
        if (gesture.pickObject != null && _touchedGameObject.transform != null && gesture.pickObject.tag == "Scrollable") {
            for (int i = 0; i < _scrollableObjects.Length; i++) {
                if (_touchedGameObject == _scrollableObjects[i]) {
                    if (_useScroll) {
                        _scrolling = true;
                    }
                    break;
                }
            }
        }
    }

    private void ScrollTouch(Gesture gesture)
    {
        if (_scrolling) {
            if (gesture.touchCount == 1) {
                if (_scrolling) {
                    Vector2 deltaPosition = gesture.deltaPosition;
                    // Pixels to units, then subtracted so the content tracks the finger: with 128
                    // px per unit, a 64 px drag right moves the camera 0.5 left.
                    deltaPosition.x /= _pixelPerMeter;
                    deltaPosition.y /= _pixelPerMeter;
                    Vector3 position = transform.position;
                    if (!_lockedX) {
                        position.x -= deltaPosition.x;
                    }
                    if (!_lockedY) {
                        position.y -= deltaPosition.y;
                    }
                    MoveCamera(position);
                }
            }
        }
    }

    private void ScrollTouchEnd(Gesture gesture)
    {
        if (!_carReleasedByTouch) {
            _carReleasedByTouch = true;
        }
        if (!_scrolling) {
            return;
        }
        _scrolling = false;
        // The gesture is passed so the coroutine can use its final deltaPosition for the carry-on
        // glide.
        StartCoroutine(GestureComplete(gesture));
    }

    private void MoveCamera(Vector3 position)
    {
        // Both checks are the same, so while the player moves faster than FollowMinSpeed a drag
        // moves nothing.
        if (_2D && Mathf.Abs(velocity) > FollowMinSpeed) {
            return;
        }
        if (!_2D && Mathf.Abs(velocity) > FollowMinSpeed) {
            return;
        }
        // These offsets undo any y or z change: with position.y 5 and captured y 2, positionY is
        // -3 and the camera ends at y 2.
        Vector3 positionZ = new Vector3(0f, 0f, _cameraPositionZ - position.z);
        Vector3 positionY = new Vector3(0f, _cameraPositionY - position.y, 0f);
        transform.position = position;
        transform.position += positionZ;
        transform.position += positionY;
        if (OnMoveCamera != null) {
            OnMoveCamera(transform.position - _startPosition);
        }
    }

    private void SmoothMoveCamera(Vector3 position, float smooth = 0.18f)
    {
        // For the first 3 seconds of play time nothing moves; the glide loops just keep waiting.
        if (Time.time < 3f) {
            return;
        }
        // A fresh zero velocity each call means SmoothDamp carries no speed between frames; each
        // call steps toward the target by an amount set by smooth and frame time.
        Vector3 dampVelocity = Vector3.zero;
        Vector3 cameraPosition = position;
        cameraPosition.y = _cameraPositionY;
        cameraPosition.z = _cameraPositionZ;
        transform.position = Vector3.SmoothDamp(transform.position, cameraPosition, ref dampVelocity, smooth);
        if (OnMoveCamera != null) {
            OnMoveCamera(transform.position - _startPosition);
        }
    }

    private void FollowPlayer()
    {
        Vector3 position = _playerBody.transform.position;
        if (_2D) {
            velocity = _rigidbody2D.velocity.x;
        }
        else {
            velocity = _rigidbody3D.velocity.x;
        }
        Vector3 dampVelocity = Vector3.zero;
        // Below the minimum speed the camera stays where it is.
        if (Math.Abs(velocity) > FollowMinSpeed) {
            // The player is behind the camera relative to its direction of travel, so the camera
            // waits for it to catch up.
            if (_playerBody.transform.position.x < transform.position.x && Mathf.Sign(velocity) > 0f) {
                return;
            }
            if (_playerBody.transform.position.x > transform.position.x && Mathf.Sign(velocity) < 0f) {
                return;
            }
            // Snaps when both x values round to the same integer, e.g. 10.4 and 9.6 both give 10;
            // Math.Round rounds halves to even.
            if (Math.Round(_playerBody.transform.position.x, 0) == Math.Round(transform.position.x, 0)) {
                transform.position = new Vector3(_playerBody.transform.position.x, transform.position.y, transform.position.z);
            }
            else {
                // Smooth time shrinks as speed grows: 0.1 / (4 * 5) = 0.005 s at speed 4. Only x
                // changes, and no OnMoveCamera event is raised.
                transform.position = Vector3.SmoothDamp(new Vector3(transform.position.x, transform.position.y, transform.position.z), new Vector3(position.x, transform.position.y, transform.position.z), ref dampVelocity, _timeToRemoveSmooth / (Mathf.Abs(velocity) * 5f));
            }
        }
    }

    private void FollowPoint()
    {
        // _pointTransform is set in FollowPointSwitch before _followPoint turns on.
        SmoothMoveCamera(_pointTransform.position, 0.1f);
    }

    private IEnumerator GestureComplete(Gesture gesture)
    {
        float deltaX;
        // Past a bound, the camera glides to the anchor until within Accuracy, one step per frame;
        // the next touch start ends it.
        if (OutOfBounds()) {
            deltaX = float.MaxValue;
            while (deltaX > Accuracy) {
                SmoothMoveCamera(_anchorPosition, _smoothSpeed);
                deltaX = Math.Abs(transform.position.x - _anchorPosition.x);
                yield return null;
            }
            yield break;
        }
        Vector3 toPosition = transform.position;
        // Carry-on distance, e.g. a last delta of 20 px with 128 px per unit gives 20 * 7 / 128,
        // about 1.09 units back.
        toPosition.x -= gesture.deltaPosition.x * _magicDeltaTouch / _pixelPerMeter;
        deltaX = float.MaxValue;
        while (deltaX > Accuracy) {
            SmoothMoveCamera(toPosition, _smoothSpeed);
            deltaX = Math.Abs(transform.position.x - toPosition.x);
            yield return null;
        }
    }

    private bool OutOfBounds()
    {
        bool result = false;
        // Example: right bound at x 20 with margin 4 counts as crossed past 16, and the anchor is
        // x 16.
        float margin = _isDynamicBounds ? _halfScreenWidth : 0f;
        // Right is checked first and returns at once; Left applies only when Right did not
        // trigger. A null bound is skipped.
        if (_bounds.Right != null) {
            if (transform.position.x > _bounds.Right.transform.position.x - margin) {
                _anchorPosition = _bounds.Right.transform.position;
                _anchorPosition.x -= margin;
                return true;
            }
        }
        if (_bounds.Left != null) {
            if (transform.position.x < _bounds.Left.transform.position.x + margin) {
                _anchorPosition = _bounds.Left.transform.position;
                _anchorPosition.x += margin;
                result = true;
            }
        }
        return result;
    }

    private void SetUniform()
    {
        // Half the pixel height over pixels per unit; when pixelHeight equals Screen.height this
        // is 3, showing 6 units.
        float halfHeight = camera.pixelHeight / 2f;
        camera.orthographicSize = halfHeight / _pixelPerMeter;
    }

    protected float GetPointPerMeter()
    {
        return Screen.height / UnitsHeight;
    }

    private void TurnOnTemporaryBounds(SceneMessage message)
    {
        // Bounds only come from a TemporaryBoundsController sender; anything else leaves them
        // unchanged.
        TemporaryBoundsController temporaryBoundsController = message.Sender as TemporaryBoundsController;
        if (temporaryBoundsController == null) {
            Debug.LogWarning("Incorrect bounds");
            return;
        }
        // Keeps the current bounds so that TurnOffTemporaryBounds can put them back, unless
        // temporary bounds are already on. Only Left and Right are replaced.
        if (!_isDynamicBounds) _tempBounds = new CameraBounds {
            Left = _bounds.Left,
            Right = _bounds.Right,
            Bottom = _bounds.Bottom,
            Top = _bounds.Top
        };
        _bounds.Left = temporaryBoundsController.LeftBound;
        _bounds.Right = temporaryBoundsController.RightBound;
        _isDynamicBounds = true;
    }

    private void TurnOffTemporaryBounds(SceneMessage message)
    {
        // Restores the copy saved by the first turn-on, including Bottom and Top.
        _bounds = _tempBounds;
        _isDynamicBounds = false;
    }

    private void FollowPlayerSwitch(SceneMessage message)
    {
        if (_followPoint) {
            _followPoint = false;
        }
        // Only a player body whose rigidbody was cached can be followed.
        _followPlayer = _2D ? _rigidbody2D != null : _rigidbody3D != null;
    }

    private void FollowPointSwitch(SceneMessage message)
    {
        // Data is preferred; the sender is used when Data is not a Transform.
        _pointTransform = message.Data as Transform;
        if (_pointTransform == null) {
            _pointTransform = message.Sender as Transform;
        }
        if (_pointTransform == null) {
            // The follow modes stay unchanged.
            Debug.LogWarning("Incorrect point transform");
            return;
        }
        if (_followPlayer) {
            _followPlayer = false;
        }
        _followPoint = true;
    }

    public void ActivateScroll()
    {
        // _useScroll is read at touch start, so this affects only drags that begin afterwards.
        _useScroll = true;
    }

    public void DeactivateScroll()
    {
        _useScroll = false;
    }

    private void CalculateFps()
    {
        // _timeleft starts at 0, so the first frame already produces a value.
        _timeleft -= Time.deltaTime;
        // Sums instantaneous rates; 30 frames of 1/60 s at timeScale 1 add 1800, and 1800 / 30 =
        // 60.
        _accum += Time.timeScale / Time.deltaTime;
        _frames++;
        if (_timeleft > 0f) {
            return;
        }
        _fps = _accum / _frames;
        // Below 10 is red, 10 up to 30 yellow, 30 and above green.
        if (_fps < 10f) {
            _color = Color.red;
        }
        else {
            _color = _fps < 30f ? Color.yellow : Color.green;
        }
        _timeleft = UpdateInterval;
        _accum = 0f;
        _frames = 0;
    }

    private void OnGUI()
    {
        if (!_showFPS) {
            return;
        }
        // Built lazily because GUI.skin can only be read inside OnGUI.
        if (_style == null) {
            _style = new GUIStyle(GUI.skin.label);
            _style.normal.textColor = Color.white;
            _style.alignment = TextAnchor.MiddleCenter;
        }
        GUI.color = _color;
        // The returned rectangle is kept so the label below matches the window's size.
        _startRect = GUI.Window(0, _startRect, ShowFPSWindow, string.Empty);
    }

    private void ShowFPSWindow(int windowId)
    {
        // Fills the window and shows two decimals.
        GUI.Label(new Rect(0f, 0f, _startRect.width, _startRect.height), string.Format("FPS: {0:F2}", _fps), _style);
    }
}
