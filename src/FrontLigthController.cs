/*
 * Toggles a front-light sprite between two frames when its collider is tapped or touched, or when
 * the "Light" button is released, and sends an on or off message through SceneMessenger on each
 * toggle. Start turns both frame names into sprite ids once and removes the component if the
 * sprite or collider is missing. The EasyTouch handlers are attached in OnEnable and detached in
 * OnDisable and OnDestroy.
 */
using UnityEngine;

public class FrontLigthController : MonoBehaviour 
{
	[SerializeField]
	private tk2dSprite _lightsSprite;
	
	[SerializeField]
	private string _lightsOnFrameName = "on";
	
	[SerializeField]
	private string _lightsOffFrameName = "off";
	
	[SerializeField]
	private Collider _lightsCollider;
	
	[SerializeField]
	private string _lightOnMessage = "LightOn";
	
	[SerializeField]
	private string _lightOffMessage = "LightOff";
	
	/// <summary>
	/// Picks which touch event toggles: when true only On_TouchStart acts, when false only
	/// LightsTap, so one touch never toggles twice.
	/// </summary>
	[SerializeField]
	private bool _touchStart;
	
	[SerializeField]
    private bool _useKeyControl;

	
	/// <summary>
	/// Shared by the key, tap and touch paths; it starts false, so the first toggle turns the
	/// lights on and shows the on frame.
	/// </summary>
	private bool _isLightsNowOn;
	
	private int _lightsOnFrameId;
	
	private int _lightsOffFrameId;
	
	protected void OnEnable()
	{
		EasyTouch.On_SimpleTap += LightsTap;
		EasyTouch.On_TouchStart += On_TouchStart;
	}
	
	protected void OnDisable()
	{
		EasyTouch.On_SimpleTap -= LightsTap;
		EasyTouch.On_TouchStart -= On_TouchStart;
	}
	
	protected void OnDestroy()
	{
		EasyTouch.On_SimpleTap -= LightsTap;
		EasyTouch.On_TouchStart -= On_TouchStart;
	}

    private void Update()
    {
        // GetButtonUp is true only on the frame the button is released, so holding the button
        // toggles once.
        if (_useKeyControl && Input.GetButtonUp("Light"))
        {
            if (audio != null) audio.Play();
            _isLightsNowOn = !_isLightsNowOn;

            if (_isLightsNowOn)
            {
                SceneMessenger.Instance.Send(_lightOnMessage);
                _lightsSprite.spriteId = _lightsOnFrameId;
            }
            else
            {
                SceneMessenger.Instance.Send(_lightOffMessage);
                _lightsSprite.spriteId = _lightsOffFrameId;
            }
        }
    }
	protected void Start()
	{
		if (_lightsSprite == null)
		{
			Debug.LogError("Front lights sprite has not been assigned in " + gameObject.name);
			Destroy(this);
			return;
		}

        if(_lightsCollider == null)
		{
			Debug.LogError("Front lights collider has not been assigned in " + gameObject.name);
			Destroy(this);
			return;
		}

		// The ids are looked up here once; Update and the touch handlers only assign these cached
		// ints.
		_lightsOnFrameId = _lightsSprite.GetSpriteIdByName(_lightsOnFrameName);
		_lightsOffFrameId = _lightsSprite.GetSpriteIdByName(_lightsOffFrameName);
	}


	protected void LightsTap(Gesture gesture)
	{
		if (_touchStart) return;

		// The EasyTouch events are static, so every instance sees every gesture; this check
		// ignores gestures on other objects.
		if (gesture.pickObject != _lightsCollider.gameObject) return;
		
		if (audio != null) audio.Play();
		_isLightsNowOn = !_isLightsNowOn;
		
		if(_isLightsNowOn)
		{
			SceneMessenger.Instance.Send(_lightOnMessage);
			_lightsSprite.spriteId = _lightsOnFrameId;
		}
		else
		{
			SceneMessenger.Instance.Send(_lightOffMessage);
			_lightsSprite.spriteId = _lightsOffFrameId;
		}
	}
	protected void On_TouchStart(Gesture gesture)
	{
		if (!_touchStart) return;
		
		if(gesture.pickObject != _lightsCollider.gameObject) return;

		if (audio != null) audio.Play();
		_isLightsNowOn = !_isLightsNowOn;
		
		if(_isLightsNowOn)
		{
			SceneMessenger.Instance.Send(_lightOnMessage);
			_lightsSprite.spriteId = _lightsOnFrameId;
		}
		else
		{
			SceneMessenger.Instance.Send(_lightOffMessage);
			_lightsSprite.spriteId = _lightsOffFrameId;
		}
	}
}
