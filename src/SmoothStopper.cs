/*
 * Slows the player's horizontal motion on each frame when neither the Left nor the Right button is
 * held and no touch on the player or the car button is active.
 */
using UnityEngine;

public class SmoothStopper : MonoBehaviour {

    [SerializeField] Rigidbody _player;
    [SerializeField] float      _brakeCoefficient = 0.9f;
    [SerializeField] LayerMask layerMask = 5;

    public bool _brake = false;
    public bool _touched = false;

    public int currentIndex = 0;

    void OnEnable()
    {
        EasyTouch.On_TouchStart += OnTouchStart ;
        EasyTouch.On_TouchUp += OnTouchUp ;
    }

    void  OnDisable (){
        EasyTouch.On_TouchStart -= OnTouchStart ;
        EasyTouch.On_TouchUp -= OnTouchUp ;
    }

    void  OnDestroy (){
        EasyTouch.On_TouchStart -= OnTouchStart ;
        EasyTouch.On_TouchUp -= OnTouchUp ;
    }


    // Use this for initialization
    void Start () {
        
    }
	
	// Update is called once per frame
    void Update()
    {
        if (!_touched && !Input.GetButton("Left") && !Input.GetButton("Right"))
            _brake = true;
        
        // Braking is skipped on frames with exactly zero x speed or held input; otherwise x
        // velocity is scaled, so with 0.9 a speed of 10 is 9 after one frame and about 3.5 after
        // ten.
        if ((_brake && Mathf.Abs(_player.velocity.x) <= 0) || 
            Input.GetButton("Left") || Input.GetButton("Right") || _touched)
        {
            _brake = false;
        }
        else if (_brake)
        {
            _player.velocity = new Vector3(_player.velocity.x * _brakeCoefficient, _player.velocity.y, _player.velocity.z);
        }
    }

    private void OnTouchStart(Gesture gesture)
    {
        if (!gesture.pickObject)
            return;
        // Matching is by tag, so any object with the player's tag counts, as does one named
        // CarControlButton.
        if (gesture.pickObject.tag == _player.tag || gesture.pickObject.name == "CarControlButton")
            _touched = true;
    }

    private void OnTouchUp(Gesture gesture)
    {
        // The touch on the car ends wherever the finger is lifted.
        _touched = false;
    }
}
