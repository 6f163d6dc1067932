/*
 * Moves a picked object toward lower z while it is touched and puts it back when the touch ends.
 * It listens to EasyTouch start and up events for that. Trigger callbacks set the flags that
 * change or block this behaviour. Update pins the object to its starting z while _inTrigger is
 * set.
 */
using UnityEngine;

public class TouchZChanger : MonoBehaviour 
{
    [SerializeField]
    Collider            _trigger;
    
    [SerializeField]
    Collider            _farZtrigger;
    
    [SerializeField]
    Collider            _fixZtrigger;
    
    [SerializeField]
    bool                _changeLayer;
    
    
    /// <summary>
    /// Z recorded in Start. Every move either returns to it or offsets from it.
    /// </summary>
    float               _zPos;
    
    bool                _inTrigger;
    int                 _tLayer;
    
    bool                _inFarZtrigger;
	
	void Start ()
	{
        // Start records z and layer before any touch can shift them, so touch up and leaving the
        // fix-z trigger can restore them.
        _zPos =                  transform.position.z;
        _tLayer =                 gameObject.layer;
	}
	
	void Update ()
	{
        // While _inTrigger is set, z is reset every frame and both touch handlers ignore this
        // object.
        if (_inTrigger)
        {
           
           transform.position = new Vector3(transform.position.x,transform.position.y,_zPos);
        }
	}
    
    
    void OnTriggerEnter (Collider coll)
    {
       
            
        if (coll == gameObject.collider)
        {
            _inTrigger = true;
             
            
             
        }
        
    }
    
    void OnTriggerStay (Collider coll)
    {
        if (coll == gameObject.collider)
        {
            _inTrigger = true;
            
        }
        
        if (coll == _farZtrigger.collider)
        {
            _inFarZtrigger = true;
        }  
    }
    
    void OnTriggerExit (Collider coll)
    {
        
         if (coll == _farZtrigger.collider)
        {
            _inFarZtrigger = false;
        }
        
        // Leaving the fix-z trigger resets z to the start value. The layer is restored only when
        // the rigidbody is non-kinematic, as it is after a far-z release.
        if (coll == _fixZtrigger.collider)
        {
            transform.position = new Vector3(transform.position.x,transform.position.y,_zPos);
            if (_changeLayer && !gameObject.transform.rigidbody.isKinematic)
            {
                gameObject.layer = _tLayer;
            }
        }
    }
    
    void OnEnable()
    {
        
        // Handlers added here are removed in OnDisable. OnDestroy removes them again, which has no
        // effect on a delegate that no longer holds them.
        EasyTouch.On_TouchStart +=          OnTouchStart;
        EasyTouch.On_TouchUp +=             OnTouchUp;
    }
    
	void OnDisable()
    {
        EasyTouch.On_TouchStart -=          OnTouchStart;
        EasyTouch.On_TouchUp -=             OnTouchUp;
    }
	
    void OnDestroy()
    {
       EasyTouch.On_TouchStart -=          OnTouchStart;
        EasyTouch.On_TouchUp -=             OnTouchUp;
    }
    
    void OnTouchStart (Gesture gesture)
    {
        if (gesture.pickObject == gameObject && !_inTrigger)
        {
            // With a start z of 5, a touch moves the object to -5, or to -25 inside the far-z
            // trigger.
            transform.position = new Vector3(transform.position.x,transform.position.y,_zPos - 10);
            if (_changeLayer)
            {
                 gameObject.layer =     29;
            }
           
            
            // Inside the far-z trigger, the object also leaves its parent and is handed to physics
            // by making its rigidbody non-kinematic.
            if (_inFarZtrigger)        {
                transform.position =               new Vector3(transform.position.x,transform.position.y,_zPos - 30);
                gameObject.transform.parent =                   null;
                gameObject.rigidbody.isKinematic =              false;
            }
        }
    }
    
    void OnTouchUp (Gesture gesture)
    {
        if (gesture.pickObject == gameObject && !_inTrigger)
        {
            transform.position = new Vector3(transform.position.x,transform.position.y,_zPos);
            
            // While the rigidbody is still kinematic, the layer set on touch start is kept.
            if (_changeLayer && !gameObject.transform.rigidbody.isKinematic)
            {
                 gameObject.layer =     _tLayer;
            }
        }
    }
}
