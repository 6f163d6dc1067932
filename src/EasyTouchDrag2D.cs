/*
 * Lets a single touch drag a non-kinematic 2D rigidbody with the configured tag, using a
 * SpringJoint2D on a kinematic helper that is created once and reused. On touch start the body
 * under the finger is picked, and its drag and gravity scale are swapped for the configured
 * values. The joint is set up but left unconnected; a coroutine then attaches the body and moves
 * the helper with the finger each frame until the touch ends. Touch up and the drop message
 * restore the body's settings, and static events report when a drag starts and finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EasyTouchDrag2D : MonoBehaviour
{
    [SerializeField]
    private float _frequence = 300f;
    [SerializeField]
    private float _damperFactor = 1f;
    [SerializeField]
    private float _distance = 0.0005f;
    [SerializeField]
    private float _garavityScale;
    [SerializeField]
    private float _drag;
    /// <summary>
    /// How far above the start point the helper may go; the default Infinity sets no ceiling.
    /// </summary>
    [SerializeField]
    private float _fixUpDrag = Mathf.Infinity;
    [SerializeField]
    private string _forTag;
    [SerializeField]
    private bool _centerOfMass;
    /// <summary>
    /// When set, the body stays detached while the finger is within 0.4 units of where the touch
    /// began.
    /// </summary>
    [SerializeField]
    private bool _carDrag;

    public string DropMessage = "DropBody";

    public delegate void DragFinishHandler(GameObject draggedObject);

    public delegate void DragStartHandler(GameObject draggedObject);

    public static event DragFinishHandler OnDragFinish;

    public static event DragStartHandler OnDragStart;

    private float _defaultDrag;

    private SpringJoint2D _springJoint2D;
    private AnchoredJoint2D _joint;

    private Vector3 _gesturePos;
    private Collider2D _coll;
    private Gesture _gesture;
    private float _oldGravity;
    private float _oldDrag;
    private float _oldAngularDrag;
	/// <summary>
	/// Holds the full world-space start point of the touch, not just its y.
	/// </summary>
	private Vector2 _startDragPosY;

    private bool _touched;

	#region LogicMP

        private void OnEnable()
        {
            EasyTouch.On_TouchStart += OnTouchStart;
            EasyTouch.On_TouchDown += OnTouchDown;
            EasyTouch.On_TouchUp += OnTouchUp;

            SceneMessenger.Instance.Subscribe(DropMessage, DropBody);
        }

        private void DropBody(SceneMessage message)
        {
            StopAnyDrag();
        }

        private void OnDisable()
        {
            EasyTouch.On_TouchStart -= OnTouchStart;
            EasyTouch.On_TouchDown -= OnTouchDown;
            EasyTouch.On_TouchUp -= OnTouchUp;

            SceneMessenger.Instance.Unsubscribe(this);
        }

        private void OnDestroy()
        {
            EasyTouch.On_TouchStart -= OnTouchStart;
            EasyTouch.On_TouchDown -= OnTouchDown;
            EasyTouch.On_TouchUp -= OnTouchUp;

            SceneMessenger.Instance.Unsubscribe(this);   
        }

        private void OnTouchStart(Gesture gesture)
        {
			Camera camera = FindCamera();
			_gesture = gesture;

            if(gesture.touchCount != 1)
                return;

			
			// Point query in world space at the touch, limited to EasyTouch's pickable layers.
			var hits = Physics2D.OverlapPointAll(gesture.GetTouchToWordlPoint(camera.transform.position.z), EasyTouch.instance.pickableLayers);
			
			// Takes the first overlapping collider with a Rigidbody2D; a touch that finds none, or a
			// body that may not be dragged, leaves _coll empty.
			_coll = null;
			foreach (var hit in hits)
			{
				if (hit.rigidbody2D != null)
				{
					_coll = hit;
					break;
				}
			}
            if (_coll == null)
            {
                return;
            }

			if (!_coll.rigidbody2D || _coll.rigidbody2D.isKinematic || !_coll.rigidbody2D.gameObject.CompareTag(_forTag))
            {
                _coll = null;
                return;
            }

            // The body's own drag and gravity scale are saved here, and StopAnyDrag puts them
            // back.
            _defaultDrag = _coll.rigidbody2D.drag;
		
			_oldGravity = _coll.rigidbody2D.gravityScale;
            
			_coll.rigidbody2D.drag = _drag;
            _coll.rigidbody2D.gravityScale = _garavityScale;

			if (_springJoint2D == null)
			{
				var rbdHostGo = new GameObject("2DRigidbody dragger");
				var rbdHost = rbdHostGo.AddComponent<Rigidbody2D>();

				_springJoint2D = rbdHostGo.AddComponent<SpringJoint2D>();

				// Kinematic, so physics does not move the helper; DragObject positions it.
				rbdHost.isKinematic = true;
			}

            _touched = true;

            if (_centerOfMass)
            {
				_springJoint2D.connectedAnchor = new Vector2(0, 0);
                _springJoint2D.anchor = new Vector2(0, 0);
            }
            else
            {
                _springJoint2D.anchor = new Vector2(0, 0);
                // Without the center-of-mass option, the connected anchor is the offset from the
                // body's position to the touch point. Example: a body at (1, 1) touched at (1.5,
                // 2) gives (0.5, 1).
                _springJoint2D.connectedAnchor = new Vector2(-(_coll.gameObject.transform.position.x - (gesture.GetTouchToWordlPoint(0)).x), -(_coll.gameObject.transform.position.y - (gesture.GetTouchToWordlPoint(0)).y));
            }
            _springJoint2D.frequency = _frequence;
            _springJoint2D.dampingRatio = _damperFactor;
            _springJoint2D.distance = _distance;
            _springJoint2D.connectedBody = _coll.rigidbody2D;
            


            // The body is left unconnected here; DragObject connects it on its first frame unless
            // the car rule keeps it detached.
            _springJoint2D.connectedBody = null;
			
			_startDragPosY = gesture.GetTouchToWordlPoint(0);

            if (OnDragStart!=null)
            {
                OnDragStart(_coll.gameObject);
            }

			// Started by name; it runs while _touched is true.
			StartCoroutine ("DragObject");
        }

		/// <summary>
		/// Keeps the latest gesture for DragObject.
		/// </summary>
		private void OnTouchDown(Gesture gesture)
		{
			_gesture = gesture;
		}



        private void OnTouchUp(Gesture gesture)
        {
            // OnDragFinish fires before the body is released, and only when a body was picked.
            if (OnDragFinish!=null && _coll != null)
            {
                OnDragFinish(_coll.gameObject);
            }
            // Clearing _touched ends DragObject at its next frame.
            _touched = false;

            
            StopAnyDrag();

        }

        public void StopAnyDrag()
        {
            if (_springJoint2D == null || _coll == null)
            {
                return;
            }

            // Only bodies tagged _forTag are restored.
            if (_coll.tag != _forTag)
            {
                return;
            }

            // The joint may be unconnected here (a car let go near the start); the body is
            // restored all the same.
            if (_coll.rigidbody2D != null)
            {
                _springJoint2D.connectedBody = null;
                _coll.rigidbody2D.drag = _defaultDrag;
                _coll.rigidbody2D.gravityScale = _oldGravity;
                _coll = null;
            }
        }

        private IEnumerator DragObject()
        {

            while (_touched)
            {
                // With _carDrag, a finger less than 0.4 units from the touch start keeps the body
                // detached. In any other case the body is attached again every frame.
                if (Vector2.Distance(_startDragPosY, _gesture.GetTouchToWordlPoint(0)) < 0.4f &&
                    _carDrag)
                {
                    _springJoint2D.connectedBody = null;
                }
                else
                {
                    _springJoint2D.connectedBody = _coll.rigidbody2D;

                    // Example with start y 0 and _fixUpDrag 2: a finger at y 1.5 gives 1.6 < 2, so
                    // the helper goes to the finger, lowered by the spring distance. A finger at y
                    // 1.95 gives 2.05, so the helper is held at y 2 and the connected anchor's y
                    // is set to 0.
                    if (_gesture.GetTouchToWordlPoint(0).y + 0.1f < _startDragPosY.y + _fixUpDrag)
                    {
                        _springJoint2D.gameObject.transform.position =
                            new Vector3(_gesture.GetTouchToWordlPoint(0).x,
                                        _gesture.GetTouchToWordlPoint(0).y - _springJoint2D.distance);
                    }
                    else
                    {
                        _springJoint2D.gameObject.transform.position =
                            new Vector3(_gesture.GetTouchToWordlPoint(0).x, _startDragPosY.y + _fixUpDrag, 0);
                        _springJoint2D.connectedAnchor = new Vector2(_springJoint2D.connectedAnchor.x, 0);
                    }
                }

                yield return null;
            }
        }
		

		/// <summary>
		/// Uses a camera on this object if there is one, otherwise the main camera.
		/// </summary>
		private Camera FindCamera()
		{
			return camera ? camera : Camera.main;
		}
		#endregion
}
