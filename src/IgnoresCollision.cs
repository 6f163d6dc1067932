using UnityEngine;

public class IgnoresCollision : MonoBehaviour
{
	[SerializeField]
	private IgnorableObjects[] colliders;

	[SerializeField]
	private bool _foundAllColliders;

	private void Start()
	{
		IgnorableObjects[] array = colliders;
		foreach (IgnorableObjects ignorableObjects in array)
		{
			Collider[] firstObj = ignorableObjects.FirstObj;
			foreach (Collider firstCollider in firstObj)
			{
				Collider[] secondObj = ignorableObjects.SecondObj;
				foreach (Collider secondCollider in secondObj)
				{
					// When set, the ignore covers every collider on both game objects, not just
					// the listed ones; for example, 2 and 3 colliders give 6 ignored pairs.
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
