/*
 * Base for trigger zones that attach an AttractedObject. While the object's TargetCollider is
 * inside this trigger, the attractor registers itself as AttractedObject.Attractor and clears that
 * on exit. Subclasses implement ConnectionComplete, which runs when AttractedObject raises
 * OnConnectionComplete; the event is subscribed in OnEnable and removed in OnDisable and
 * OnDestroy. Start records the box collider's size and center, so MakeColliderSmaller can flatten
 * the box toward an anchor and MakeColliderBigger or a subclass can restore it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public abstract class BaseAttractor : MonoBehaviour {
    public Transform Anchor;
    public AttractedObject AttractedObject;

    protected BoxCollider BoxCollider;
    /// <summary>
    /// The original size and center are captured once in Start and used later as the restore
    /// values.
    /// </summary>
    protected Vector3 BoxColliderSize;
    protected Vector3 BoxColliderCenter;

    private bool _isInTrigger;

    protected void Start() {
        // The collider is forced into trigger mode so that enter and exit arrive as trigger
        // callbacks instead of collisions.
        collider.isTrigger = true;
        BoxCollider = collider as BoxCollider;
        if (BoxCollider != null) {
            BoxColliderSize = BoxCollider.size;
            BoxColliderCenter = BoxCollider.center;
        } 

        if (AttractedObject == null) {
			Debug.LogWarning("arractor script has been destroyed because attracted object is null");
			Destroy(this);
        }

        if (Anchor == null) {
            // Without an assigned Anchor, the attractor's own transform serves as the anchor.
            Anchor = gameObject.transform;
        }
    }
	
	protected void OnEnable() {
		if (AttractedObject != null) {
			AttractedObject.OnConnectionComplete += ConnectionComplete;
		} else {
			Debug.LogWarning("arractor script has been destroyed because attracted object is null");
			Destroy(this);
		}
	}
	
	protected void OnDisable() {
		if (AttractedObject != null) {
			AttractedObject.OnConnectionComplete -= ConnectionComplete;
		} else {
			Debug.LogWarning("arractor script has been destroyed because attracted object is null");
			Destroy(this);
		}
	}
	
	protected void OnDestroy() {
		if (AttractedObject != null) {
			AttractedObject.OnConnectionComplete -= ConnectionComplete;
		} else {
			Debug.LogWarning("arractor script has been destroyed because attracted object is null");
			Destroy(this);
		}
	}

    protected void OnTriggerEnter(Collider targetCollider) {
        // Only the attracted object's own target collider counts; any other collider passing
        // through is ignored.
        if (targetCollider == AttractedObject.TargetCollider) {
            _isInTrigger = true;
            AttractedObject.Attractor = this;
        }
    }

    protected void OnTriggerExit(Collider targetCollider) {
        if (targetCollider == AttractedObject.TargetCollider) {
            _isInTrigger = false;
            AttractedObject.Attractor = null;
        }
    }

    public void MakeColliderSmaller(Transform anchorPoint) {
        // The center moves to the anchor's offset from this object, and the depth is zeroed. For
        // example, this object at (2,0,0) and the anchor at (3,1,0) give a center of (1,1,0).
        BoxCollider.center = -gameObject.transform.position + anchorPoint.position;
        BoxCollider.size = new Vector3(BoxColliderSize.x, BoxColliderSize.y, 0);
    }

    public void MakeColliderBigger() {
        // The box is restored only while the target is still inside the trigger.
        if (_isInTrigger) {
            BoxCollider.size = new Vector3(BoxColliderSize.x, BoxColliderSize.y, BoxColliderSize.z);
            BoxCollider.center = BoxColliderCenter;
        }
    }

    public abstract void ConnectionComplete();
}
