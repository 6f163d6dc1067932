/*
 * Lets a touched object fall under physics and, on release, glide so that its AnchorPoint lands on
 * the assigned Attractor's anchor. A touch start calls ActivatePhysic, which turns physics on and,
 * after a short wait, detaches the object, sets its z and asks the attractor to enlarge its
 * collider. A touch up makes the body kinematic, locks it and runs MoveBody, which on arrival
 * shrinks the attractor collider and reports ConnectionComplete. SceneMessenger lock and unlock
 * messages also toggle IsLocked.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class AttractedObject : MonoBehaviourCachedTransform
{
	private const string UntouchableTag = "Untouchable";
    private const string IgnoreEasyTouchLayerName = "IgnoreEasyTouch";

	public bool IsActive = true;
    [HideInInspector]
    public BaseAttractor Attractor;

	[SerializeField]
	private bool _transporterScene;

	/// <summary>
	/// Point on this object that is lined up with the attractor's anchor; the whole object moves by
	/// that point's offset.
	/// </summary>
	public Transform AnchorPoint;
	public Collider TargetCollider;

    public float MovementSpeed = 0.1f;
    
    public float RotationSpeed = 0.3f;

	[HideInInspector]
	public float StartPositionByZ;

	/// <summary>
	/// z used after activation when ResetOnStartPositionByZ is false.
	/// </summary>
	public float ZorderAfterJoint;

    [SerializeField]
    private bool _connectOnDragOnly;

	public bool IsConnected;

	public delegate void ConnectionCompleteEnterHandler();

    [SerializeField]
	private string _lockedMessage = "connectionComplete";

    [SerializeField]
    private string _unlockedMessage = "connectionBreak";

	public event ConnectionCompleteEnterHandler OnConnectionComplete;

    private string _startTag;

    private bool _isLocked;

	public bool IsLocked
	{
		get { return _isLocked; }
		set
		{
			// In transporter scenes the layer is left alone and only the flag changes.
			if (!_transporterScene) {
				gameObject.layer = value ? _ignoreEasyTouchLayer : _startLayer;
			}
			_isLocked = value;
		}
	}

    [SerializeField]
    private bool _useStartRotation;

	private int _ignoreEasyTouchLayer;
	private int _startLayer;

	private bool _isMoving;

	public bool ResetOnStartPositionByZ = true;
	public bool ResetParrent = true;

	protected void Awake()
	{
		// Recorded in Awake, before any Start runs, so the resting z is known before anything
		// moves.
		StartPositionByZ = gameObject.transform.position.z;
	}

	protected void Start()
	{
        _startTag = gameObject.tag;
		_startLayer = gameObject.layer;
		_ignoreEasyTouchLayer = LayerMask.NameToLayer(IgnoreEasyTouchLayerName);
        
        if (TargetCollider == null)
        {
            // Falls back to this object's own collider.
            TargetCollider = collider;
        }
	}

    protected void OnEnable()
    {
        EasyTouch.On_TouchStart += TouchStart;
        EasyTouch.On_TouchUp += TouchUp;
        // Message names come from the inspector; OnDisable unsubscribes by owner rather than by
        // message name.
        SceneMessenger.Instance.Subscribe(_unlockedMessage, EnableObject);
        SceneMessenger.Instance.Subscribe(_lockedMessage, DisableObject);
    }

    protected void OnDisable()
    {
        EasyTouch.On_TouchStart -= TouchStart;
        EasyTouch.On_TouchUp -= TouchUp;
        SceneMessenger.Instance.Unsubscribe(this);
    }

    protected void OnDestroy()
    {
        EasyTouch.On_TouchStart -= TouchStart;
        EasyTouch.On_TouchUp -= TouchUp;
        SceneMessenger.Instance.Unsubscribe(this);
    }

    protected void TouchStart(Gesture gesture)
    {
		if (!IsActive)
		{
			return;
		}

		if (gesture.pickObject == gameObject)
        {
            ActivatePhysic();
        }
    }

    protected void DisableObject(SceneMessage message)
    {
        IsLocked = true;
    }

    protected void EnableObject(SceneMessage message)
    {
        IsLocked = false;
    }

	public void TouchUp(Gesture gesture)
	{
		if (gesture.pickObject == gameObject && Attractor != null)
		{
			if(!IsActive)
			{
				return;
			}
			DeactivatePhysic();
            IsLocked = true;
            // Earlier coroutines are not stopped here; MoveBody's _isMoving guard drops a second
            // call while one is running.
            StartCoroutine(MoveBody(Attractor.Anchor));
		}
    }

	/// <summary>
	/// Moves the whole object by the step that brings AnchorPoint toward the anchor, so the
	/// object's pivot need not sit at AnchorPoint. Example: with MovementSpeed 0.1 and a 3-unit
	/// gap, the first frame moves 0.3 and leaves 2.7. The loop stops when x and y are both within
	/// MovementSpeed; the remaining offset, z included, is then added in one step.
	/// </summary>
	protected IEnumerator MoveBody(Transform anchor)
	{	
		if (_isMoving)
        {
            yield break;
        }
		_isMoving = true;
		// MOVE IT
		rigidbody.isKinematic = true;

		Vector3 position = (AnchorPoint.position);
		var accuracy = MovementSpeed;
	    while (Mathf.Abs(anchor.position.x - AnchorPoint.transform.position.x) > accuracy || Mathf.Abs(anchor.position.y - AnchorPoint.transform.position.y) > accuracy)
		{
			Vector3 newPosition = Vector3.Lerp(AnchorPoint.transform.position, anchor.position, MovementSpeed);

		    if (_useStartRotation)
		    {
		        Quaternion rotaiton = Quaternion.Lerp(AnchorPoint.transform.rotation, anchor.rotation, RotationSpeed);
		        transform.rotation = rotaiton;
		    }

		    var delta = newPosition - position;
			transform.position += delta;
			// Read again after the move, so the next delta is measured from where AnchorPoint
			// actually is.
			position = AnchorPoint.position;
			yield return null;
		}

		if (_useStartRotation)
		{
		    transform.rotation = anchor.rotation;
		}
		// FIX ANIMATION ERROR (EXACT)
		var target = anchor.position - AnchorPoint.position;
		transform.position += target;
        _isMoving = false;
        // Returns the object to its start layer before the attractor is told.
        IsLocked = false;
	    if (Attractor != null)
	    {
            Attractor.MakeColliderSmaller(AnchorPoint);
            Attractor.ConnectionComplete();
        }
	}

	public void ActivatePhysic()
	{
		rigidbody.isKinematic = false;
        StartCoroutine(ActivateWaitCoroutine());
	}

    IEnumerator ActivateWaitCoroutine()
    {
        yield return new WaitForSeconds(Time.deltaTime*2);

		if(ResetParrent)
		{
        	gameObject.transform.parent = null;
		}

        // Restores the z recorded in Awake, or uses ZorderAfterJoint instead.
        if (ResetOnStartPositionByZ)
        {
            gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, StartPositionByZ);
        }
        else
        {
            gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, ZorderAfterJoint);
        }
        if (Attractor != null)
        {
            Attractor.MakeColliderBigger();
        }
    }
	
	public void DeactivatePhysic()
	{
		rigidbody.isKinematic = true;
	}
}
