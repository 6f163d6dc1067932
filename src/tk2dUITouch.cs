/*
 * Holds one touch's phase, finger id, screen position, movement and time step as read-only
 * properties. They are filled from explicit values or copied from a Unity Touch.
 */
using UnityEngine;

// Simulated Unity Touch class
public struct tk2dUITouch
{
	// this is an arbitrary number
	public const int MOUSE_POINTER_FINGER_ID = 9999; 
	
	/// <summary>
	/// Calling this() lets the struct's auto-property backing fields be assigned before the private
	/// setters run.
	/// </summary>
	public tk2dUITouch(TouchPhase _phase, int _fingerId, Vector2 _position, Vector2 _deltaPosition, float _deltaTime) : this() {
		phase = _phase;
		fingerId = _fingerId;
		position = _position;
		deltaPosition = _deltaPosition;
		deltaTime = _deltaTime;
	}
	
	public tk2dUITouch(Touch touch) : this() {
		phase = touch.phase;
		fingerId = touch.fingerId;
		position = touch.position;
		deltaPosition = touch.deltaPosition;
		deltaTime = touch.deltaTime;
	}
	
	public TouchPhase phase { get; private set; }
	public int fingerId { get; private set; }
	public Vector2 position { get; private set; }
	public Vector2 deltaPosition { get; private set; }
	public float deltaTime { get; private set; }
	
	public override string ToString () {
		// Values are joined with commas in constructor order.
		return phase.ToString() + "," + fingerId + "," + position + "," + deltaPosition + "," + deltaTime;
	}
}
