/*
 * Completes a connection by making the attracted object kinematic and parenting it under this
 * collider's parent so that it moves with it. It then turns off interpolation and broadcasts a
 * message, which is "connectionComplete" by default.
 */
using UnityEngine;

public class KinematicAttractor : BaseAttractor {
    [SerializeField] private string _onConnectionCompleteMessage = "connectionComplete";

    public override void ConnectionComplete() {
        AttractedObject.rigidbody.isKinematic = true;
        AttractedObject.transform.parent = collider.transform.parent;
		AttractedObject.rigidbody.interpolation =  RigidbodyInterpolation.None;
		SceneMessenger.Instance.Send(_onConnectionCompleteMessage);
	}
}
