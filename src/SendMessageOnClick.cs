using UnityEngine;

/// <summary>
/// Sends _message when an EasyTouch simple tap picks this GameObject. It listens to the static tap
/// event only while enabled, and sends nothing when the message is empty.
/// </summary>
public class SendMessageOnClick : MonoBehaviour
{
    [SerializeField]
    private string _message = string.Empty;

    protected void OnEnable()
    {
        EasyTouch.On_SimpleTap += this.EasyTouchOnOnSimpleTap;
    }

    protected void OnDisable()
    {
        EasyTouch.On_SimpleTap -= this.EasyTouchOnOnSimpleTap;
    }

    protected void OnDestroy()
    {
        // Removing a handler that is not attached does nothing, so running this after OnDisable is
        // harmless.
        EasyTouch.On_SimpleTap -= this.EasyTouchOnOnSimpleTap;
    }

    private void EasyTouchOnOnSimpleTap(Gesture gesture)
    {
        // The tap event is global, so taps on other objects reach this handler and are ignored
        // here.
        if(gesture.pickObject != this.gameObject) return;

        if (this._message != string.Empty)
            SceneMessenger.Instance.Send(_message);
    }
}
