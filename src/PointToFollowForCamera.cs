/*
 * While one of the listed objects is pressed, sends "OnFollowPoint" with the follow point through
 * SceneMessenger; a release over a listed object sends "OnFollowPlayer". _isFollowPointNow makes
 * the release message follow only a press. With no point assigned, this object's transform is
 * used.
 */
using UnityEngine;

public class PointToFollowForCamera : MonoBehaviour
{
	[SerializeField]
	private Transform _pointToFollow;

	private string _cameraFollowPointMessage = "OnFollowPoint";

	private string _cameraFollowPlayerMessage = "OnFollowPlayer";

	[SerializeField]
	private GameObject[] _objectsWhichSetCameraFollowPoint;

	private bool _isFollowPointNow;
	
	private void Start()
	{
		if (_objectsWhichSetCameraFollowPoint.Length == 0)
		{
			Destroy(this);
		}
		
		if (_pointToFollow == null)
		{
			Debug.LogWarning("You doesnt set follow point. Follow point will be " + gameObject.name + " object");
			_pointToFollow = gameObject.transform;
		}
	}
	private void OnEnable()
	{
		EasyTouch.On_TouchStart += TouchOnOblect;
		EasyTouch.On_TouchUp += ReleaseObject;
	}

	private void OnDisable()
	{
		EasyTouch.On_TouchStart -= TouchOnOblect;
		EasyTouch.On_TouchUp -= ReleaseObject;
	}
	private void OnDestroy()
	{
		EasyTouch.On_TouchStart -= TouchOnOblect;
		EasyTouch.On_TouchUp -= ReleaseObject;
	}
	private void TouchOnOblect(Gesture gesture)
	{
		// The loop variable hides the inherited gameObject property. The loop stops at the first
		// match, so one press sends one message.
		foreach (var gameObject in _objectsWhichSetCameraFollowPoint)
		{
			if(gesture.pickObject == gameObject)
			{
				_isFollowPointNow = true;
				SceneMessenger.Instance.Send(_cameraFollowPointMessage,this, _pointToFollow);
				break;
			}
		}
	}
	private void ReleaseObject(Gesture gesture)
	{
		if(_isFollowPointNow)
		{
			foreach (var gameObject in _objectsWhichSetCameraFollowPoint)
			{
				// The release must also be over a listed object; a release elsewhere keeps the
				// camera on the point.
				if(gesture.pickObject == gameObject)
				{
					_isFollowPointNow = false;
					SceneMessenger.Instance.Send(_cameraFollowPlayerMessage);
					break;
				}
			}
		}
	}
}
