/*
 * Turns EasyTouch simple taps on this exact object into an inspector-set UnityEvent, listening
 * only while the component is enabled.
 */
using UnityEngine;

namespace AssetsCore {
public class Button: MonoBehaviour
{
    [SerializeField]
    private UnityEngine.Events.UnityEvent    _pressed = new UnityEngine.Events.UnityEvent();

    protected virtual void   OnEnable()
    {
        EasyTouch.On_SimpleTap += OnTouch;
    }
    
    protected virtual void   OnDisable()
    {
        EasyTouch.On_SimpleTap -= OnTouch;
    }

    private void   OnTouch(Gesture gesture)
    {
        // Exact match, so taps on children or other objects are ignored.
        if (gesture.pickObject == gameObject)
        {
            DoPressed();
        }
    }

    /// <summary>
    /// Overridable by subclasses that need to react before or instead of the event.
    /// </summary>
    protected virtual void   DoPressed()
    {
        _pressed.Invoke();
    }
}

} // namespace AssetsCore
