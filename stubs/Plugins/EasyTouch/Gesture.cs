// Stand-in for the EasyTouch plug-in's Gesture: one touch event's finger, position and picked object.
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public int touchCount;
	public Vector2 startPosition;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float actionTime;
	public GameObject pickObject;

	/// <summary>The touch's world point at depth z from the camera, or at world z when worldZ is set.</summary>
	public Vector3 GetTouchToWordlPoint(float z, bool worldZ = false)
	{
		Camera camera = EasyTouch.GetCamera();
		float depth = worldZ ? z - camera.transform.position.z : z;
		return camera.ScreenToWorldPoint(new Vector3(position.x, position.y, depth));
	}
}
