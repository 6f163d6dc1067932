/*
 * Serializable settings for one object attached to a rope joint.
 */
using UnityEngine;

[System.Serializable]
public class RopeAttachedObject {
	public GameObject go;
	public RopeAttachmentJointType jointType;
	public int jointIndex;

	public Joint jointRef;
	public Vector3 hingeAxis = Vector3.forward;
}
