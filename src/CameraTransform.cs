/*
 * On start, adds the main camera's z plus _zOffset to this object's z. For example, a camera at z
 * -10 with an offset of 2 moves an object at z 0 to z -8.
 */
using UnityEngine;

public class CameraTransform : MonoBehaviour
{
    [SerializeField]
    private float _zOffset = 0f;

	private void Start ()
	{
        var position = Camera.main.transform.position.z + _zOffset;
        transform.position += new Vector3(0, 0, position);
	}
}
