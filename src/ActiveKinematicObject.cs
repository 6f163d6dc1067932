/*
 * Lets a touched object be lifted out of its resting slot as a physics body and, when it is
 * released while still inside the slot's trigger, glides it back into place. Start records the
 * rest pose in a separate marker object that carries a flat box trigger and an
 * ActiveKinematicTrigger relay. EasyTouch touch events and the relay's enter and exit events then
 * drive the state. TouchStart calls Activate, which turns physics on and, after a short wait,
 * pulls the object forward in z and deepens the trigger box. TouchUp calls Deactivate and
 * MoveBody, which restore the pose and raise OnConnectionComplete, and an optional IDoor can block
 * both touch paths.
 */
using UnityEngine;
using System.Collections;

public class ActiveKinematicObject : MonoBehaviour
{
    /// <summary>
    /// Layer given to the object while IsLocked is true; Start turns the name into a layer index.
    /// </summary>
    private const string IgnoreEasyTouchLayerName = "IgnoreEasyTouch";

	public bool IsActive = true;

    [SerializeField]
    protected float DeltaZ;

	public delegate void ConnectionCompleteEnterHandler();

	public delegate void ReleaseConnectionExitHandler();

    [SerializeField]
    private float _speed = 0.1f;
    [SerializeField]
    private float _rotationSpeed = 0.3f;
    [SerializeField]
    private Vector2 _activeScale = Vector2.one;
    [SerializeField]
    private GameObject _doorObject;

	public event ConnectionCompleteEnterHandler OnConnectionComplete;

	public event ReleaseConnectionExitHandler OnReleaseConnection;

    [HideInInspector]
	protected bool IsDragable;
    /// <summary>
    /// True while the object's collider is inside the rest trigger. It starts true because the
    /// object begins in its slot, and TouchUp sends the object home only while it holds.
    /// </summary>
    private bool _isOnTrigger = true;
    private Vector3 _startScale;
    /// <summary>
    /// Marker created in Start at the rest pose; it owns the trigger collider and the relay, and
    /// OnDestroy removes it.
    /// </summary>
    private GameObject _startPosition;
    

    protected ActiveKinematicTrigger TriggerScript;

    private Transform _gameObjectTransform;
    private BoxCollider _startPointCollider;
    private IDoor _door; 
    private Quaternion _startRotation;
    

    /// <summary>
    /// NaN means not yet computed: the lifted trigger depth is worked out on the first activation
    /// and reused afterwards.
    /// </summary>
    private float _activePositionByZ = float.NaN;
    private float _newZposition;

	private bool _isLocked;

	public bool IsLocked
	{
		get { return _isLocked; }
		set {
			// Moves the object to the ignore layer while locked and back to the layer it had in
			// Start when unlocked; both layer fields are zero until Start has run.
			gameObject.layer = value ? _ignoreEasyTouchLayer : _startLayer;
			_isLocked = value;
		}
	}
	private int _ignoreEasyTouchLayer;
	private int _startLayer;

	protected void Start()
	{
		_startLayer = gameObject.layer;
		_ignoreEasyTouchLayer = LayerMask.NameToLayer(IgnoreEasyTouchLayerName);
		// Without a collider, or with a collider of zero depth, the slot trigger cannot be sized,
		// so the component logs an error and removes itself.
		if (gameObject.collider == null)
        {
            Debug.LogError("need collider");
            Destroy(this);
            return;
        }

        var size = gameObject.collider.bounds.size;
	    if (size.z == 0)
	    {
            Debug.LogError("collider.bounds.size.z = 0");
            Destroy(this);
            return;
	    }

        if (_doorObject != null)
        {
            // A door object without IDoor only logs; _door stays null, and CheckDoorState then
            // lets every touch through.
            _door = _doorObject.GetComponent(typeof(IDoor)) as IDoor;
            if (_door == null)
            {
                Debug.LogError("Your door doesnt implement IDoor interface");
            }
        }

        _gameObjectTransform = gameObject.transform;
        _startRotation = _gameObjectTransform.rotation;
        // Example: a rest z of 5 with DeltaZ 1 gives a lifted z of 4.
        _newZposition = _gameObjectTransform.position.z - DeltaZ;

        gameObject.rigidbody.isKinematic = true;
        _startScale = gameObject.transform.localScale;

        // The marker takes the object's parent, so it moves with that parent as the object did at
        // rest.
        _startPosition = new GameObject {name = gameObject.name + "StartPosition"};
	    _startPosition.transform.position = _gameObjectTransform.position;
        _startPosition.transform.rotation = _gameObjectTransform.rotation;
        _startPosition.transform.parent = _gameObjectTransform.parent;

        TriggerScript = _startPosition.AddComponent<ActiveKinematicTrigger>();
        TriggerScript.OnKinematicTriggerEnter += KinematicTriggerEnter;
        TriggerScript.OnKinematicTriggerExit += KinematicTriggerExit;

        _startPointCollider = _startPosition.AddComponent<BoxCollider>();
        _startPointCollider.isTrigger = true;
        // Zero depth keeps the trigger flat at rest; ActivateWaitCoroutine gives it depth later.
        _startPointCollider.size = new Vector3(collider.bounds.size.x, collider.bounds.size.y, 0);

        // Centre is the offset of the collider's bounds centre from the object's position, so the
        // trigger overlaps the collider at rest.
        _startPointCollider.center = new Vector3(collider.bounds.center.x - gameObject.transform.position.x,   
					 					 collider.bounds.center.y - gameObject.transform.position.y, 
						                 collider.bounds.center.z - gameObject.transform.position.z);
    }

    protected void OnEnable()
    {
        EasyTouch.On_TouchStart += TouchStart;
        EasyTouch.On_TouchUp += TouchUp;

        // The trigger exists once Start has run; re-enabling hooks it up again.
        if (TriggerScript != null)
        {
            TriggerScript.OnKinematicTriggerEnter += KinematicTriggerEnter;
            TriggerScript.OnKinematicTriggerExit += KinematicTriggerExit;
        }
    }

    protected void OnDisable()
    {
        EasyTouch.On_TouchStart -= TouchStart;
        EasyTouch.On_TouchUp -= TouchUp;

        if (TriggerScript != null)
        {
            TriggerScript.OnKinematicTriggerEnter -= KinematicTriggerEnter;
            TriggerScript.OnKinematicTriggerExit -= KinematicTriggerExit;
        }
    }

    protected void OnDestroy()
    {
        EasyTouch.On_TouchStart -= TouchStart;
        EasyTouch.On_TouchUp -= TouchUp;

        if (TriggerScript != null)
        {
            TriggerScript.OnKinematicTriggerEnter -= KinematicTriggerEnter;
            TriggerScript.OnKinematicTriggerExit -= KinematicTriggerExit;
            Destroy(_startPosition);
        }
    }

    protected void TouchUp(Gesture gesture)
	{
		// Only a release of this object, while it is still inside the slot trigger and the door is
		// open, sends it home; released outside the slot, it stays a physics body.
		if (gesture.pickObject == gameObject && _isOnTrigger && CheckDoorState())
		{
			// Set first so that Deactivate's IsDragable guard lets it run.
			IsDragable = true;
		    Deactivate();
		    IsLocked = true;

            // Stops a pending ActivateWaitCoroutine so it cannot lift the object again once it is
            // moving home.
            StopAllCoroutines();
            StartCoroutine(MoveBody());
		}
    }

    protected void TouchStart(Gesture gesture)
    {
		if (!IsActive)
		{
			return;
		}
		if (gesture.pickObject == gameObject && CheckDoorState())
        {
            Activate();
        }
    }

    protected void KinematicTriggerEnter(Collider currentCollider)
    {
		if(!IsActive)
		{
			return;
		}
		// IsDragable is false at rest and after MoveBody, so entering the trigger counts only
		// after an exit or a release has set it.
		if (!IsDragable)
		{
			return;
		}
        if (gameObject.collider != currentCollider) return;
        _isOnTrigger = true;
    }

    protected void KinematicTriggerExit(Collider currentCollider)
    {
		if(!IsActive)
		{
			return;
		}
        if (gameObject.collider != currentCollider)return;
        // Leaving the slot marks the object as out, so a later re-entry is counted and a later
        // Activate is ignored.
        IsDragable = true;
        _isOnTrigger = false;

		if (OnReleaseConnection != null)
		{
			OnReleaseConnection();
		}
    }

    private void Activate()
    {
        // IsDragable means the object is already out of its slot or moving home, so another touch
        // does nothing.
        if (IsDragable)
        {
            return;
        }

        rigidbody.isKinematic = false;

        StopAllCoroutines();
        StartCoroutine(ActivateWaitCoroutine());
    }

    IEnumerator ActivateWaitCoroutine()
    {
        if (float.IsNaN(_activePositionByZ)) 
        {
            // The trigger is flat here, so the depth is 2 × DeltaZ. The box is centred at the rest
            // depth, so with DeltaZ 1 a depth of 2 reaches 1 unit either side and still holds the
            // lifted object.
            _activePositionByZ = _startPointCollider.size.z + DeltaZ * 2;
        }

        yield return new WaitForSeconds(Time.deltaTime*2);

        // Detached so it moves freely while lifted; Deactivate puts it back under the marker's
        // parent.
        gameObject.transform.parent = null;

        _gameObjectTransform.localScale = new Vector3(_activeScale.x, _activeScale.y, _startScale.z);

        _startPointCollider.size = new Vector3(_startPointCollider.size.x, _startPointCollider.size.y, _activePositionByZ);

        _gameObjectTransform.position = new Vector3(_gameObjectTransform.position.x, _gameObjectTransform.position.y, _newZposition);
    }

    private void Deactivate()
    {
        if (!IsDragable)
        {
            return;
        }

        rigidbody.isKinematic = true;

        gameObject.transform.parent = _startPosition.transform.parent;

        _gameObjectTransform.localScale = _startScale;

        // Flattens the trigger back to its rest depth, so the next activation starts again from
        // zero.
        _startPointCollider.size = new Vector3(_startPointCollider.size.x, _startPointCollider.size.y, 0);
    }

    /// <summary>
    /// Each frame closes _speed of the remaining gap to the marker and _rotationSpeed of the
    /// remaining rotation; with 0.1, a 2-unit gap becomes 1.8, then 1.62. The loop ends once x and
    /// y are both within _speed, because z is not compared, and then the pose snaps exactly.
    /// </summary>
    IEnumerator MoveBody()
    {
        Vector3 position = (gameObject.transform.position);
        Quaternion rotaiton = (gameObject.transform.rotation);
        var accuracy = _speed;

        while (Mathf.Abs(position.x - _startPointCollider.transform.position.x) > accuracy || Mathf.Abs(position.y - _startPointCollider.transform.position.y) > accuracy)
        {
            position = Vector3.Lerp(position, _startPointCollider.transform.position, _speed);
            rotaiton = Quaternion.Lerp(rotaiton, _startRotation, _rotationSpeed);

            gameObject.transform.position = position;
            gameObject.transform.rotation = rotaiton;
            yield return null;
        }

        gameObject.transform.position = _startPointCollider.transform.position;
        gameObject.transform.rotation = _startRotation;
        IsDragable = false;

	    // Listeners run while IsLocked is still true; the object is unlocked only after the event.
	    if (OnConnectionComplete != null)
	    {
            OnConnectionComplete();
		}

        IsDragable = false;
	    IsLocked = false;
	}

    private bool CheckDoorState()
    {
        if (_door == null)
        {
            return true;
        }
        return _door.GetDoorState();
    }
}
