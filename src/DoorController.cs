/*
 * Opens and closes a door when its collider is tapped or on scene messages. Each change plays an
 * animation and a sound and announces the new state by message, with the door as sender. IDoor
 * lets receivers such as CarEngine read the door's state and whether it affects engine volume.
 */
using UnityEngine;

public interface IDoor
{
	bool GetDoorState();
	bool GetAffectsEngine();
}

public class DoorController : MonoBehaviour, IDoor
{
	[SerializeField]
	private Animation _doorAnimation;
	[SerializeField]
	private GameObject _doorCollider;

	[SerializeField]
	private string _openDoorAnimaionName = "DoorOpen";
	[SerializeField]
	private string _closeDoorAnimationName = "DoorClose";

	[SerializeField]
	private string _openDoorMessage = "OpenDoor";
	[SerializeField]
	private string _closeDoorMessage = "CloseDoor";

	[SerializeField]
	private string _messageWhenDoorOpens = "DoorNowOpen";
	[SerializeField]
	private string _messageWhenDoorClose = "DoorNowClose";

	[SerializeField]
	private AudioClip _openDoorSound;
	[SerializeField]
	private AudioClip _closeDoorSound;
	[SerializeField]
	private float _closeDelay = 0.3f;
	[SerializeField]
	private bool _affectsEngine = false;

	private AudioSource _audioSource;

	private bool _isOpen;

	protected void OnEnable()
	{
		EasyTouch.On_SimpleTap += DoorChangeStateByTouch;
		
		SceneMessenger.Instance.Subscribe(_openDoorMessage, DoorOpenByMessage);
		SceneMessenger.Instance.Subscribe(_closeDoorMessage, DoorCloseByMessage);
	}

	protected void OnDisable()
	{
		EasyTouch.On_SimpleTap -= DoorChangeStateByTouch;
		
		SceneMessenger.Instance.Unsubscribe(this);
	}

	protected void OnDestroy()
	{
		EasyTouch.On_SimpleTap -= DoorChangeStateByTouch;
		
		SceneMessenger.Instance.Unsubscribe(this);
	}

	protected void Start()
	{
		_audioSource = gameObject.AddComponent<AudioSource>();
		_audioSource.loop = false;
		_audioSource.rolloffMode = AudioRolloffMode.Linear;
		_audioSource.maxDistance = 500;
		_audioSource.volume = 0.7f;
	}

	/// <summary>
	/// Taps on other objects, or taps during an animation, are ignored; any other tap toggles the
	/// door.
	/// </summary>
	private void DoorChangeStateByTouch(Gesture gesture)
	{
		if(gesture.pickObject != _doorCollider)
		{
			return;
		}
		else if(_doorAnimation.isPlaying == true)
		{
			return;
		}
		DoorChangeState();
	}

	private void DoorOpenByMessage(SceneMessage message)
	{
		// Messages only move the door toward the requested state, so a repeated open message is
		// ignored, as is any message while an animation plays.
		if (_doorAnimation.isPlaying || _isOpen)
		{
			return;
		}
		DoorChangeState();
	}

	private void DoorCloseByMessage(SceneMessage message)
	{
		if (_doorAnimation.isPlaying || !_isOpen)
		{
			return;
		}
		DoorChangeState();
	}

	/// <summary>
	/// The only place _isOpen changes. The close sound waits _closeDelay seconds, while the open
	/// sound plays at once.
	/// </summary>
	private void DoorChangeState()
	{
		if(_isOpen)
		{
			_doorAnimation.Play(_closeDoorAnimationName);
			_isOpen = false;

			_audioSource.clip = _closeDoorSound;
			_audioSource.PlayDelayed(_closeDelay);

			// Sent with this as sender, which CarEngine casts to IDoor.
			SceneMessenger.Instance.Send(_messageWhenDoorClose, this);
		}
		else
		{
			_doorAnimation.Play(_openDoorAnimaionName);
			_isOpen = true;

			_audioSource.clip = _openDoorSound;
			_audioSource.Play();
			
			SceneMessenger.Instance.Send(_messageWhenDoorOpens, this);
		}
	}

	public bool GetDoorState()
	{
		return _isOpen;
	}

	public bool GetAffectsEngine()
	{
		return _affectsEngine;
	}
}
