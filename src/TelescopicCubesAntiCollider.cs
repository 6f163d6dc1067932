/*
 * While the collider set as _trigger overlaps this object, collisions between this object's own
 * collider and each listed collider are ignored. When it leaves, those collisions are restored.
 */
using UnityEngine;

public class TelescopicCubesAntiCollider : MonoBehaviour 
{
    [SerializeField]
	Collider			_trigger;
 
    [SerializeField]
    Collider[]			_uncolliderable;
	
	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
    
    void OnTriggerEnter (Collider collider)
    {
        // Overlaps with any other collider leave the listed pairs as they are.
        if (collider == _trigger)
        {
            foreach (Collider item in _uncolliderable)
            {
                Physics.IgnoreCollision(gameObject.collider,item, true);
            }
        }
    }
    
    void OnTriggerExit (Collider collider)
    {
        if (collider == _trigger)
        {
            foreach (Collider item in _uncolliderable)
            {
                Physics.IgnoreCollision(gameObject.collider,item, false);
            }
        }
    }
}
