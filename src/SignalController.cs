/*
 * Toggles a siren on each tap of its collider: on starts a looping sound and a tk2d animation
 * clip, and off stops both and restores the default frame. Start checks the references, adds an
 * AudioSource with linear roll-off and caches the default frame id.
 */
using UnityEngine;

public class SignalController : MonoBehaviour 
{
	[SerializeField]
	private GameObject _signalColliderGameObject;
	
	[SerializeField]
	private tk2dSpriteAnimator _signalSpriteAnimator;
	
	[SerializeField]
	private string _defaultFrameName = "0";
	
	[SerializeField]
	private string _signalAnimationClipName = "LightsOn";

	[SerializeField]
	private AudioClip _signalSound; 

	
	/// <summary>
	/// Starts false, so the first tap turns the siren on.
	/// </summary>
	private bool _isAinmatedNow;
	
	private int _defaultFrameId;

	private AudioSource _audioSource;

	
	protected void OnEnable()
	{
		EasyTouch.On_SimpleTap += SirenTap;
	}
	
	protected void OnDisable()
	{
		EasyTouch.On_SimpleTap -= SirenTap;
	}
	
	protected void OnDestroy()
	{
		EasyTouch.On_SimpleTap -= SirenTap;
	}
	
	protected void Start()
	{
		if (_signalColliderGameObject == null)
		{
			Debug.LogError("Signal collider has not been assigned in " + gameObject.name);
			Destroy(this);
		}
		if (_signalSpriteAnimator == null)
		{
			Debug.LogError("Signal sprite has not been assigned in " + gameObject.name);
			Destroy(this);
			return;
		}

		_audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.rolloffMode = AudioRolloffMode.Linear;
        _audioSource.maxDistance = 10000;
		_defaultFrameId = _signalSpriteAnimator.Sprite.GetSpriteIdByName(_defaultFrameName);
	}
	
	protected void SirenTap(Gesture gesture)
	{
		if (gesture.pickObject != _signalColliderGameObject) return;

		// Each tap on the collider flips the state, so taps turn the siren on and off in turn.
		_isAinmatedNow = !_isAinmatedNow;

		if (_isAinmatedNow)
		{
			_audioSource.clip = _signalSound;
			_audioSource.loop = true;
			_audioSource.Play();
			_signalSpriteAnimator.Play(_signalAnimationClipName);
		}
		else
		{
			_audioSource.Stop();
			_signalSpriteAnimator.Stop();
			// The default frame is set after stopping so the sprite rests on a known idle frame.
			_signalSpriteAnimator.Sprite.SetSprite(_defaultFrameId);
		}
	}
}
