/*
 * Variant of AttractedObject that joins without a drag. It swaps the base touch start and touch up
 * handlers for a touch-down handler. When a listed pickable object is touched while _collider is
 * inside this object's trigger, it runs the same locking move onto the attractor's anchor as a
 * release would.
 */
using UnityEngine;

public class AutoAttracted : AttractedObject
{
    [SerializeField]
    private Collider _collider;

    [SerializeField]
    private GameObject[] _pickableObjects;

	private bool _enter;
    protected new void OnEnable()
    {
        base.OnEnable();
        // Removes the two handlers that base.OnEnable has just added.
        EasyTouch.On_TouchStart -= TouchStart;
        EasyTouch.On_TouchUp -= TouchUp;
        EasyTouch.On_TouchDown += OnTouchDown;
    }

    protected void OnDisable()
    {
        EasyTouch.On_TouchDown -= OnTouchDown;
    }

    protected void OnDestroy()
    {
        EasyTouch.On_TouchDown -= OnTouchDown;
    }

    protected void OnTouchDown(Gesture gesture)
    {
        if (IsConnected)
        {
            return;
        }

		foreach (var pickObject in _pickableObjects)
		{
			// _enter is set and cleared only by _collider entering and leaving this object's
			// trigger.
			if (gesture.pickObject == pickObject && _enter)
			{
				JoitTo();
			}
		}
    }

    protected void OnTriggerEnter(Collider targetCollider)
    {
        if (targetCollider == _collider)
        {
            _enter = true;
        }
    }

    protected void OnTriggerExit(Collider targetCollider)
    {
        if (targetCollider == _collider)
        {
            _enter = false;
        }
    }

    protected void JoitTo()
    {
		if(!IsActive)
		{
			return;
		}
        // Once connected, further touches do not start another join.
        if (IsConnected)
        {
            return;
        }

        // Starts ActivateWaitCoroutine, which later detaches the object, sets its z and enlarges
        // the attractor collider, while the kinematic move below runs.
        ActivatePhysic();
        if (Attractor != null)
        {
            DeactivatePhysic();
            IsLocked = true;
            StartCoroutine(MoveBody(Attractor.Anchor));
        }
    }
}
