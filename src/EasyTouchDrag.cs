/*
 * Lets a single touch drag a non-kinematic 3D rigidbody with the configured tag by pulling it with
 * a spring. On touch start a raycast picks the body, and a kinematic helper with a
 * ConfigurableJoint is created once and then reused. The helper's x and y drives are set, and a
 * coroutine moves it under the finger each frame while the joint pulls the body after it.
 * EasyTouch events supply the latest gesture, scene messages can drop the body or change the
 * spring, and static events report when a drag starts and finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EasyTouchDrag : MonoBehaviour
{
    [SerializeField]
    private float _spring = 300f;
    [SerializeField]
    private float _damper = 5f;
    [SerializeField]
    private float _maxForce = 1f;
    [SerializeField]
    private float _fixUpDrag = Mathf.Infinity;
    [SerializeField]
    private bool _attachToCenterOfMass;
    [SerializeField]
    private string _forTag;
    [SerializeField]
    private bool _itsHosePipe;

    private ConfigurableJoint _configurableJoint;

    /// <summary>
    /// Dragged body, shared by all instances. DragObject keeps running only while it is set.
    /// </summary>
    public static GameObject ConnectedBody;

    public string DropMessage = "DropBody";
    public string ChangeSpringMessage = "ChangeSpring";

    private Gesture _gesture;
    private float _oldDrag;
    private float _oldAngularDrag;
    private Vector3 _startDragPos;


    public static Camera Camera;

    public delegate void DragFinishHandler(GameObject draggedObject);

    public delegate void DragStartHandler(GameObject draggedObject);

    public static event DragFinishHandler OnDragFinish;

    public static event DragStartHandler OnDragStart;

    public GameObject Dragger
    {
        get { return _configurableJoint != null ? _configurableJoint.gameObject : null; }
    }

	#region LogicMP
		
		private void OnEnable()
		{
			EasyTouch.On_TouchStart += OnTouchStart;
			EasyTouch.On_TouchDown += OnTouchDown;
			EasyTouch.On_TouchUp += OnTouchUp;

	        SceneMessenger.Instance.Subscribe(DropMessage, DropBody);
            SceneMessenger.Instance.Subscribe(ChangeSpringMessage, ChangeSpring);
		}

	    private void DropBody(SceneMessage message)
	    {
	        StopAnyDrag();
	    }

        /// <summary>
        /// The new spring is stored for later drags and, if the joint already exists, applied to
        /// its current drives too.
        /// </summary>
        private void ChangeSpring(SceneMessage message)
        {
            if (message.Data is float)
            {
                _spring = (float)message.Data;
            }
            if (!_configurableJoint)
            {
                return;
            }
            var xDrive = _configurableJoint.xDrive;
            var yDrive = _configurableJoint.yDrive;
            if (message.Data is float)
            {
                var spring = (float)message.Data;
                yDrive.positionSpring = spring;
                xDrive.positionSpring = spring;
            }
            _configurableJoint.yDrive = yDrive;
            _configurableJoint.xDrive = xDrive;
        }

        private void OnDisable()
        {
            EasyTouch.On_TouchStart -= OnTouchStart;
            EasyTouch.On_TouchDown -= OnTouchDown;
            EasyTouch.On_TouchUp -= OnTouchUp;

            SceneMessenger.Instance.Unsubscribe(this);
            StopAnyDrag();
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
            if (!gameObject.activeSelf)
            {
                return;
            }
		    _gesture = gesture;
		    Camera camera = FindCamera();
		    RaycastHit hit;

            // Exactly one finger must be down and a raycast into pickableLayers must hit a
            // rigidbody. That body must also be non-kinematic and carry _forTag.
            if (gesture.touchCount != 1 || !Physics.Raycast(camera.ScreenPointToRay(gesture.position), out hit, Mathf.Infinity, EasyTouch.instance.pickableLayers))
            {
                return;
            }
		
			if (!hit.rigidbody || hit.rigidbody.isKinematic || !hit.rigidbody.gameObject.CompareTag(_forTag))
            {
                return;
            }
		
			// The helper is created on the first drag and kept. It is kinematic so physics does
			// not move it, and it carries DragSpringChanger so spring messages reach the live
			// joint.
			if (!_configurableJoint)
		    {
		        var rbdHostGo = new GameObject("Rigidbody dragger");
		        var rbdHost = rbdHostGo.AddComponent<Rigidbody>();

		        _configurableJoint = rbdHostGo.AddComponent<ConfigurableJoint>();

                rbdHostGo.AddComponent<DragSpringChanger>();

                rbdHost.isKinematic = true;
		    }
            var xDrive = _configurableJoint.xDrive;
            var yDrive = _configurableJoint.yDrive;

            _configurableJoint.transform.position = hit.point;

			if (_attachToCenterOfMass)
			{
				// The center of mass is local to the body, so it is turned into world space and
				// then into the helper's local space. Otherwise the joint anchors at the helper
				// itself, which is at the touched point.
				var anchor = hit.rigidbody.transform.TransformDirection(hit.rigidbody.centerOfMass) + hit.rigidbody.transform.position;
				anchor = _configurableJoint.transform.InverseTransformPoint(anchor);
				_configurableJoint.anchor = anchor;
			}
			else
			{
				_configurableJoint.anchor = Vector3.zero;
			}

		    var jdm = JointDriveMode.PositionAndVelocity;

            yDrive.mode = jdm;
            xDrive.mode = jdm;

            var tvalue = _spring;

            yDrive.positionSpring = tvalue;
            xDrive.positionSpring = tvalue;

            // The force limit scales with the body's mass: mass 4 with _maxForce 1 gives 4.
            tvalue = hit.rigidbody.mass * _maxForce;

            yDrive.maximumForce = tvalue;
            xDrive.maximumForce = tvalue;

            tvalue = _damper;

            yDrive.positionDamper = tvalue;
            xDrive.positionDamper = tvalue;

            if (_itsHosePipe)
            {
                _configurableJoint.angularZMotion = ConfigurableJointMotion.Locked;
            }

			_startDragPos = hit.point;

            _configurableJoint.yDrive = yDrive;
            _configurableJoint.xDrive = xDrive;

            // From here on the joint pulls the body toward the helper.
            _configurableJoint.connectedBody = hit.rigidbody;
            ConnectedBody = hit.rigidbody.gameObject;

            // The hit distance is passed on so the finger drags the body at the same depth from
            // the camera.
            StartCoroutine("DragObject", hit.distance);

		    if (OnDragStart!=null)
		    {
		        OnDragStart(ConnectedBody);
		    }
		}

        /// <summary>
        /// Keeps the latest gesture so DragObject follows the finger.
        /// </summary>
        private void OnTouchDown(Gesture gesture)
        {
            _gesture = gesture;
        }

        private void OnTouchUp(Gesture gesture)
		{
            StopAnyDrag();		
		}
	
		/// <summary>
		/// Detaches only when a body is attached. ConnectedBody is cleared before OnDragFinish
		/// fires, which ends DragObject at its next frame. Called on touch up, on the drop message
		/// and when the component is disabled.
		/// </summary>
		public void StopAnyDrag()
		{
		    if (_configurableJoint == null)
		    {
		        return;
		    }
            if (_configurableJoint.connectedBody != null && ConnectedBody != null)
            {
                var droppedBody = ConnectedBody;
                _configurableJoint.connectedBody = null;
				ConnectedBody = null;

			    if (OnDragFinish!=null)
			    {
                    OnDragFinish(droppedBody);
			    }
		    }
		}

        private IEnumerator DragObject(float distance)
        {
            Camera mainCamera = FindCamera();

            // Runs once per frame until the gesture no longer has exactly one touch or the body is
            // dropped.
            while (((_gesture.touchCount == 1) & (ConnectedBody != null)))
            {
                var tray = mainCamera.ScreenPointToRay(_gesture.position);

                // The target keeps the body's own z, and its y stays within _fixUpDrag of the
                // start. Example: start y 2, _fixUpDrag 1 and the finger at y 5 give min(max(5,
                // 1), 3) = 3.
                var pos = tray.GetPoint(distance);
                pos.z = ConnectedBody.transform.position.z;
                pos.y = Mathf.Min(Mathf.Max(pos.y, _startDragPos.y - _fixUpDrag), _startDragPos.y + _fixUpDrag);
                // A DragAxisFixer on the body pins each flagged axis to the helper's current
                // position, so the body moves only along the other axis.
                if (ConnectedBody.GetComponent<DragAxisFixer>() != null)
                {
                    if (ConnectedBody.GetComponent<DragAxisFixer>().XAxisFixed)
                    {
                        pos.x = _configurableJoint.transform.position.x;
                    }
                    if (ConnectedBody.GetComponent<DragAxisFixer>().YAxisFixed)
                    {
                        pos.y = _configurableJoint.transform.position.y;
                    }
                }
                _configurableJoint.transform.position = pos;

                yield return null;
            }
        }

        /// <summary>
        /// Uses the static Camera when it is set, then a camera on this object, then the main
        /// camera.
        /// </summary>
        private Camera FindCamera()
        {
            if (Camera)
                return Camera;

            if (camera)
                return camera;

            return Camera.main;
        }

		#endregion
}
