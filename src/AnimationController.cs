/*
 * Plays a named animation and an optional sound when this object is touched. EasyTouch events are
 * subscribed on enable and removed on disable and destroy. A touch start applies the configured
 * wrap mode and starts the animation and sound; a touch up sets the wrap mode to Once and stops
 * the sound.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{
    private AudioSource _audioSource;

    [SerializeField]
    private WrapMode _wapMode;

    [SerializeField]
    private AudioClip _sound;

    [SerializeField]
    private int _closeDelay = 12000;

	[SerializeField]
	private string _animationName = "CameraFlash";

	private void OnEnable()
	{
		EasyTouch.On_TouchStart += this.On_TouchStart;
		EasyTouch.On_TouchUp += this.On_TouchUp;
	}

	private void OnDisable()
	{
		EasyTouch.On_TouchStart -= this.On_TouchStart;
		EasyTouch.On_TouchUp -= this.On_TouchUp;
	}

	private void OnDestroy()
	{
		EasyTouch.On_TouchStart -= this.On_TouchStart;
		EasyTouch.On_TouchUp -= this.On_TouchUp;
	}

    private void Start()
    {
        _audioSource = gameObject.GetComponent<AudioSource>();
        if (_audioSource)
        {
            // With linear rolloff the sound fades to silence only at 10000 units.
            _audioSource.rolloffMode = AudioRolloffMode.Linear;
            _audioSource.maxDistance = 10000;
        }
    }

    void On_TouchStart(Gesture gesture)
    {
        if (gesture.pickObject != null && gesture.pickObject == this.gameObject)
        {
            if (animation == null)
            {
                return;
            }
            animation.wrapMode = _wapMode;
            // The named clip is started only if it is not already playing, so repeated touches do
            // not restart it.
            if (!animation.IsPlaying(_animationName))
            {
                animation.Play(_animationName);
            }
            if (_audioSource)
            {
                // The configured clip is assigned on every touch before playing.
                _audioSource.clip = _sound;
                _audioSource.Play();
            }
            animation.Play();
        }
    }

    void On_TouchUp(Gesture gesture)
    {
        if (gesture.pickObject != null && gesture.pickObject == this.gameObject)
        {
            if (animation == null)
            {
                return;
            }
            animation.wrapMode = WrapMode.Once;
            if (_audioSource)
            {
                _audioSource.Stop();
            }
        }
    }
}
