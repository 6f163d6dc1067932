/*
 * Connects the attracted object through a FixedJoint added to Rigidbody's object when
 * ConnectionComplete runs, optionally sending a locked message. The joint is torn down when the
 * configured scene message arrives. After teardown, physics resumes and IsLocked clears at once,
 * while IsConnected clears only after _timeToUnlock seconds through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class FixedJointAttractor : BaseAttractor {
    protected FixedJoint _joint;
	
    public Rigidbody Rigidbody;

    [SerializeField] protected string _destroyJointMessage = string.Empty;

    /// <summary>
    /// This delay is how long IsConnected stays true after the joint is destroyed.
    /// </summary>
    protected float _timeToUnlock = 1f;

    [SerializeField]
    private string _lockedMessage = string.Empty ;

    public override void ConnectionComplete() {
        AttractedObject.rigidbody.isKinematic = false;
		if (_lockedMessage!=null)
         SceneMessenger.Instance.Send(_lockedMessage, this, AttractedObject.gameObject);
        _joint = Rigidbody.gameObject.AddComponent<FixedJoint>();
        _joint.connectedBody = AttractedObject.rigidbody;
		AttractedObject.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        AttractedObject.IsLocked = true;
        AttractedObject.IsConnected = true;
    }

    protected new void OnEnable() {
        // base.OnEnable is called explicitly so the ConnectionComplete subscription still happens
        // under the hiding method.
        base.OnEnable();
        // With no message name, nothing subscribes, and the joint has no teardown trigger.
        if (_destroyJointMessage != string.Empty) {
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

    protected void DestroyJoint(SceneMessage message) {
        if (_joint != null) {
            Destroy(_joint);

            // The collider, flattened by MakeColliderSmaller, returns to the size and center
            // recorded in Start.
            BoxCollider.size = new Vector3(BoxColliderSize.x, BoxColliderSize.y, BoxColliderSize.z);
            BoxCollider.center = BoxColliderCenter;
            AttractedObject.ActivatePhysic();
            AttractedObject.IsLocked = false;
			StartCoroutine(TimeToUnlocked());
        }
    }

	protected IEnumerator TimeToUnlocked() {
		yield return new WaitForSeconds(_timeToUnlock);
		AttractedObject.IsConnected = false;
	}
}
