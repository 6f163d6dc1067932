/*
 * Once at Start, turns off physics collisions between each FirstObj collider and every collider in
 * the paired SecondObj list. With _foundAllColliders set, each listed collider expands to all
 * colliders on its game object.
 */
using UnityEngine;

public class IgnoresCollision : MonoBehaviour
{
	[SerializeField]
	private IgnorableObjects[] colliders;

	[SerializeField]
	private bool _foundAllColliders;

	private void Start()
	{
		foreach (IgnorableObjects ignorableObjects in colliders)
		{
			foreach (Collider firstCollider in ignorableObjects.FirstObj)
			{
				foreach (Collider secondCollider in ignorableObjects.SecondObj)
				{
					if (_foundAllColliders)
					{
						foreach (Collider secondPart in secondCollider.gameObject.GetComponents<Collider>())
						{
							foreach (Collider firstPart in firstCollider.gameObject.GetComponents<Collider>())
							{
								Physics.IgnoreCollision(firstPart, secondPart);
							}
						}
					}
					else
					{
						Physics.IgnoreCollision(firstCollider, secondCollider);
					}
				}
			}
		}
	}
}
