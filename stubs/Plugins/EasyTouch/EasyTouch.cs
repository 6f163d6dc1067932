// Stand-in for the EasyTouch plug-in: a component that must be in the scene; each Update reads the pointer from Input and
// raises On_TouchStart, On_TouchDown (every frame while held), On_TouchUp and On_SimpleTap (a short touch that barely moved).
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchDownHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);
	public delegate void SimpleTapHandler(Gesture gesture);

	public static event TouchStartHandler On_TouchStart;
	public static event TouchDownHandler On_TouchDown;
	public static event TouchUpHandler On_TouchUp;
	public static event SimpleTapHandler On_SimpleTap;

	/// <summary>Longest touch, in seconds, that still counts as a simple tap.</summary>
	public const float TapTime = 0.3f;
	/// <summary>Farthest a touch may move, in pixels, and still count as a simple tap.</summary>
	public const float TapMove = 10f;

	public static EasyTouch instance;
	public LayerMask pickableLayers = -1;
	public Camera easyTouchCamera;
	public bool enable = true;

	private bool _touching;
	private float _startTime;
	private Vector2 _startPosition;
	private Vector2 _lastPosition;

	void Awake()
	{
		instance = this;
	}

	public static void SetEnabled(bool enable)
	{
		if (instance != null) instance.enable = enable;
	}

	public static bool GetEnabled()
	{
		return instance != null && instance.enable;
	}

	public static Camera GetCamera()
	{
		return instance != null && instance.easyTouchCamera != null ? instance.easyTouchCamera : Camera.main;
	}

	public static LayerMask GetPickableLayer()
	{
		return instance != null ? instance.pickableLayers : (LayerMask)(-1);
	}

	void Update()
	{
		Vector2 position = Input.mousePosition;
		bool down = Input.GetMouseButton(0);
		if (!enable)
		{
			_touching = false;
			return;
		}
		if (down && !_touching)
		{
			_touching = true;
			_startTime = Time.realtimeSinceStartup;
			_startPosition = _lastPosition = position;
			if (On_TouchStart != null) On_TouchStart(MakeGesture(position));
		}
		else if (down)
		{
			var gesture = MakeGesture(position);
			_lastPosition = position;
			if (On_TouchDown != null) On_TouchDown(gesture);
		}
		else if (_touching)
		{
			_touching = false;
			var gesture = MakeGesture(position);
			gesture.touchCount = 0;
			if (On_TouchUp != null) On_TouchUp(gesture);
			if (gesture.actionTime <= TapTime && Vector2.Distance(position, _startPosition) <= TapMove && On_SimpleTap != null)
				On_SimpleTap(gesture);
		}
	}

	private Gesture MakeGesture(Vector2 position)
	{
		return new Gesture
		{
			fingerIndex = 0,
			touchCount = 1,
			position = position,
			startPosition = _startPosition,
			deltaPosition = position - _lastPosition,
			actionTime = Time.realtimeSinceStartup - _startTime,
			pickObject = Pick(position)
		};
	}

	/// <summary>The object whose collider on the pickable layers is under the point: by a ray, else a 2D overlap.</summary>
	private GameObject Pick(Vector2 position)
	{
		var cam = GetCamera();
		if (cam == null) return null;
		RaycastHit hit;
		if (Physics.Raycast(cam.ScreenPointToRay(position), out hit, float.PositiveInfinity, pickableLayers))
			return hit.collider.gameObject;
		var overlap = Physics2D.OverlapPoint(cam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), pickableLayers);
		return overlap != null ? overlap.gameObject : null;
	}
}
