/*
 * Connects the attracted object through a HingeJoint on Rigidbody's object, anchored at Anchor's
 * local position and turning about z. The joint is removed when the configured scene message
 * arrives. Unlike the fixed variant, it sends no locked message and leaves IsConnected untouched.
 */
using UnityEngine;

public class HingeJointAttractor : BaseAttractor {
    private HingeJoint _joint;

    public Rigidbody Rigidbody;

    [SerializeField] private string _destroyJointMessage = string.Empty;

    public override void ConnectionComplete() {
        AttractedObject.rigidbody.isKinematic = false;
        _joint = Rigidbody.gameObject.AddComponent<HingeJoint>();
        _joint.anchor = Anchor.localPosition;
        // The z axis limits the swing to the x-y plane.
        _joint.axis = new Vector3(0, 0, 1);
        _joint.connectedBody = AttractedObject.rigidbody;
		AttractedObject.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        AttractedObject.IsLocked = true;
    }
	
	protected new void OnEnable() {
		base.OnEnable();
		// With an empty message name, no teardown subscription is made.
		if (_destroyJointMessage!=string.Empty)
		{
			SceneMessenger.Instance.Subscribe(_destroyJointMessage, DestroyJoint);
		}
	}
	
	protected new void OnDisable() {
		base.OnDisable();
		SceneMessenger.Instance.Unsubscribe(this);
	}
	
	protected new void OnDestroy() {
		base.OnDestroy();
		SceneMessenger.Instance.Unsubscribe(this);
	}
	
	/// <summary>
	/// This reverses ConnectionComplete: it removes the joint, restores the collider, reactivates
	/// physics and clears the lock.
	/// </summary>
	private void DestroyJoint(SceneMessage message) {
		if (_joint != null) {
			Destroy(_joint);
			
			BoxCollider.size = new Vector3(BoxColliderSize.x, BoxColliderSize.y, BoxColliderSize.z);
			BoxCollider.center = BoxColliderCenter;
			AttractedObject.ActivatePhysic();
            AttractedObject.IsLocked = false;
		}
	}
}
