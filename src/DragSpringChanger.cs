/*
 * Lives on the dragger object that EasyTouchDrag creates. While enabled, it listens for the
 * spring-change scene message and sets the position spring of its ConfigurableJoint's x and y
 * drives.
 */
using UnityEngine;

public class DragSpringChanger : MonoBehaviour
{
	[SerializeField]
	private string _changeDraggerSpringMessage = "ChangeSpring";
	
	#region Logic

		private void OnEnable()
		{
			SceneMessenger.Instance.Subscribe(_changeDraggerSpringMessage, ChangeSpring);
		}


		private void OnDisable()
		{
			SceneMessenger.Instance.Unsubscribe(this);
		}
	
		private void OnDestroy()
		{
			SceneMessenger.Instance.Unsubscribe(this);
		}

		private void ChangeSpring(SceneMessage message)
		{
            ConfigurableJoint configJoint = GetComponent<ConfigurableJoint>();
		    // JointDrive is a struct, so the drives are copied, changed and assigned back. Message
		    // data that is not a float leaves the spring as it was.
		    var xDrive = configJoint.xDrive;
            var yDrive = configJoint.yDrive;
			if (message.Data is float)
			{
			    var spring = (float) message.Data;
                yDrive.positionSpring = spring;
                xDrive.positionSpring = spring;
			}
            configJoint.yDrive = yDrive;
            configJoint.xDrive = xDrive;
		}

	#endregion
}
