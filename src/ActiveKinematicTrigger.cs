/*
 * Passes Unity's trigger enter and exit callbacks for the collider on its own object on to
 * subscribers as C# events, along with the other collider. With no subscriber the callback does
 * nothing. ActiveKinematicObject adds one of these to its rest marker.
 */
using UnityEngine;

public class ActiveKinematicTrigger : MonoBehaviour
{
    public delegate void KinematicTriggerEnterHandler(Collider collider);

    public delegate void KinematicTriggerExitHandler(Collider collider);
 
    public event KinematicTriggerEnterHandler OnKinematicTriggerEnter;

    public event KinematicTriggerExitHandler OnKinematicTriggerExit;

    private void OnTriggerEnter(Collider currentCollider)
    {
        if (OnKinematicTriggerEnter != null)
        {
            OnKinematicTriggerEnter(currentCollider);
        }
    }

    private void OnTriggerExit(Collider currentCollider)
    {
        if (OnKinematicTriggerExit != null)
        {
            OnKinematicTriggerExit(currentCollider);
        }
    }
}
