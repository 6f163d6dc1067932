/*
 * Marker read by EasyTouchDrag while dragging; a set flag holds the drag target's x or y where it
 * is.
 */
using UnityEngine;

public class DragAxisFixer : MonoBehaviour
{
    public bool XAxisFixed;
    public bool YAxisFixed;
}
