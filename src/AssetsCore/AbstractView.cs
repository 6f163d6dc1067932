using UnityEngine;
using UnityEngine.Events;

namespace AssetsCore {

/// <summary>
/// A popup that Show opens; a tap on its close object hides it and invokes _onHide.
/// </summary>
public class AbstractView : MonoBehaviour
{
    [SerializeField]
    protected GameObject        _closeObject;

    public UnityEvent           _onHide = new UnityEvent();

    protected virtual void      OnEnable()
    {
        EasyTouch.On_SimpleTap += OnTap;
    }

    protected virtual void      OnDisable()
    {
        EasyTouch.On_SimpleTap -= OnTap;
    }

    public virtual void         Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void         Hide()
    {
        gameObject.SetActive(false);
        _onHide.Invoke();
    }

    protected virtual void      OnTap(Gesture gesture)
    {
        if (gesture.pickObject != null && gesture.pickObject == _closeObject) {
            Hide();
        }
    }
}

} // namespace AssetsCore
