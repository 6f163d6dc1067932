/*
 * Moves the _pomp object between two local heights and plays the attached audio while it travels.
 * Each tap on either toucher object flips which height it heads for.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class StandController : MonoBehaviour
{
    [SerializeField] private GameObject _base;
    [SerializeField] private GameObject _pomp;
    [SerializeField] private GameObject _toucher;
    [SerializeField] private GameObject _toucher2;
    [SerializeField] float StartPosition = -0.095f;
    [SerializeField] float EndPosition = -0.42f;
    private bool _start = true;

    public void OnEnable()
    {
        EasyTouch.On_SimpleTap += Switch;
    }

    public void OnDisable()
    {
        EasyTouch.On_SimpleTap -= Switch;
    }

    public void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= Switch;
    }

    /// <summary>
    /// Taps on any other picked object are ignored. A tap during travel reverses the direction and
    /// restarts the audio.
    /// </summary>
    void Switch(Gesture gesture)
    {
        if (gesture.pickObject != _toucher && gesture.pickObject != _toucher2)
        {
            return;
        }
        audio.Play();
        _start = !_start;
    }

    void Update()
    {
        var position = _start ? StartPosition : EndPosition;

        if (Mathf.Abs(_pomp.transform.localPosition.y - position) < 0.01f)
        {
            audio.Stop();
            return;
        }

        var pos = _pomp.transform.localPosition;
       // Steps 0.01 per frame toward the target. Going from -0.095 to -0.42, the 0.325 gap shrinks
       // to 0.005 after 32 frames, which is under the 0.01 tolerance, so movement and audio stop.
       pos.y += pos.y > position ? -0.01f : 0.01f;
        _pomp.transform.localPosition = pos;
    }
}
