/*
 * Moves this object in LateUpdate so it tracks _target on x while keeping the main camera's y and
 * z from Start. The fixed path snaps to that point every frame; the smooth path does nothing until
 * three seconds of game time have passed, then damps toward the same point.
 */
using UnityEngine;

public class Follow : MonoBehaviourCachedTransform
{
    [SerializeField] private Transform _target;

    private float _cameraPositionZ;
    private float _cameraPositionY;

    private bool _isFixed = true;

    protected void Start()
    {
        _cameraPositionZ = Camera.main.transform.position.z;
        _cameraPositionY = Camera.main.transform.position.y;
    }

    protected void LateUpdate()
    {
        if(!_target)
            return;

        if(_isFixed)
        {
            MoveCamera();
        }
        else
        {
            SmoothMoveCamera();
        }

    }
    private void MoveCamera()
    {
        var positionZ = new Vector3(0, 0, _cameraPositionZ - _target.position.z);
        var positionY = new Vector3(0, _cameraPositionY - _target.position.y, 0);
        // The three steps give (target x, start y, start z): for example, a target at (4,1,2) with
        // a camera y of 3 and z of -10 yields (4,3,-10).
        transform.position = _target.position;
        transform.position += positionZ;
        transform.position += positionY;
    }

    private void SmoothMoveCamera()
    {
        if (Time.time < 3f)
            return;

        var v = new Vector3();
        var cameraPosition = _target.position;
        cameraPosition.y = _cameraPositionY;
        cameraPosition.z = _cameraPositionZ;

        this.transform.position = Vector3.SmoothDamp(this.transform.position, cameraPosition, ref v, 0.18f);
    }
}
