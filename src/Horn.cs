/*
 * Plays a horn clip while its collider is pressed and stops it on release, sending start and stop
 * messages through SceneMessenger and raising the static OnHornTap event on each press. Start adds
 * the AudioSource with linear roll-off over a large distance.
 */
using UnityEngine;

public class Horn : MonoBehaviour
{
	public string StopMessage = "hornStop";

	public string StartMessage = "hornStart";

	[SerializeField]
	private AudioClip _hornSound;
	
	[SerializeField]
	private GameObject _hornColliderGameObject;

	[SerializeField]
	private bool _notStopWhenThrow;
	
	[SerializeField]
	private bool _loop;

	
	[SerializeField]
	private bool _useKeyControl;

	private AudioSource _audioSource;
	private bool _pressed;

	/// <summary>
	/// Starts with an empty handler, so it can be raised without a null check when nobody
	/// subscribes.
	/// </summary>
	public static event System.Action<GameObject> OnHornTap = (agm) => { };
	
	private void Start()
	{
		_audioSource = gameObject.AddComponent<AudioSource>();
		_audioSource.rolloffMode = AudioRolloffMode.Linear;
        _audioSource.maxDistance = 10000;
	}
	private void OnEnable()
	{
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_TouchUp += OnTouchUp;
	}
	
	private void OnDisable()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchUp;
	}
	private void OnDestroy()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchUp;
	}
	private void OnTouchStart(Gesture gesture)
	{
		if (gesture.pickObject != _hornColliderGameObject)
		{
			return;
		}
		
		OnHornTap(gameObject);
		_pressed = true;
		_audioSource.clip = _hornSound;
		
		if (_loop)
		{
			_audioSource.loop = true;
		}
		
		_audioSource.Play();
		
		SceneMessenger.Instance.Send(StartMessage, this);
	}
	
	private void OnTouchUp(Gesture gesture)
	{
		// With _notStopWhenThrow set, a release never stops the clip, so it plays to its end or
		// keeps looping.
		if (_audioSource != null && !_notStopWhenThrow)
		{
			
			// A release over the horn collider, or of the touch that pressed the horn, stops the sound.
			if (gesture.pickObject == _hornColliderGameObject || _pressed)
			{
				_pressed = false;
				_audioSource.Stop();
				SceneMessenger.Instance.Send(StopMessage, this, gameObject);
			}
		}
	}
}
