/*
 * Turns this object's collider into a trigger and rebroadcasts its trigger callbacks through
 * static events shared by every instance. Each event passes both the entering object and this
 * trigger, so listeners can tell sources apart.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class GameTriger : MonoBehaviour
{
	public delegate void CollisionHandler(GameObject gObject, GameObject triger, bool enter);

	private Collider _collider;

	public static event CollisionHandler OnCollision;

	public static event CollisionHandler OnCollisionStay;

	private void Start()
	{
		_collider = gameObject.GetComponent<Collider>();
		_collider.isTrigger = true;
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (OnCollision != null)
		{
			OnCollision(collider.gameObject, gameObject, true);
		}
	}

	private void OnTriggerStay(Collider collider)
	{
		if (OnCollisionStay != null)
		{
			OnCollisionStay(collider.gameObject, gameObject, true);
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		// Exit reuses OnCollision and differs from enter only by the false flag.
		if (OnCollision != null)
		{
			OnCollision(collider.gameObject, gameObject, false);
		}
	}
}
