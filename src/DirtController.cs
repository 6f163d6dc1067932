/*
 * Plays a dirt particle effect on a wheel while that wheel's WheelController reports acceleration.
 * While it plays, the emitter is turned to one of two fixed yaw angles chosen by the sign of the
 * car's x velocity. At Start the emitter is parented under the wheel.
 */
using UnityEngine;

public class DirtController : MonoBehaviour {

	[SerializeField]
	private GameObject _wheel;
	[SerializeField]
	private GameObject _car;
	
	private WheelController _wheelController;
	private bool _check = true;
	
	private void Start()
	{
		transform.parent = _wheel.transform;
		_wheelController = _wheel.GetComponentInChildren<WheelController>();
	}
	
	private void Update()
	{
		// Particles start or stop only when NoAcceleration changes. _check starts true, so a wheel
		// that is accelerating on the first frame starts them at once.
		if(_check != _wheelController.NoAcceleration)
		{
			_check = _wheelController.NoAcceleration;
			
			if(_wheelController.NoAcceleration == false)
			{
				ActiveDirt(true);
			}
			else
			{
				ActiveDirt(false);
			}
		}
		
		if(_wheelController.NoAcceleration == false)
		{
			// Yaw is 108 when x velocity is above zero and 285 otherwise, including when the car
			// is stopped.
			if(_car.rigidbody.velocity.x > 0)
			{
				gameObject.transform.localEulerAngles = new Vector3(gameObject.transform.localEulerAngles.x, 108f, gameObject.transform.localEulerAngles.z);
			}
			else
			{
				gameObject.transform.localEulerAngles = new Vector3(gameObject.transform.localEulerAngles.x, 285f, gameObject.transform.localEulerAngles.z);
			}
		}
	}
	
	public void ActiveDirt(bool active)
	{
		if(active)
		{
			particleSystem.Play();
		}
		else
		{
			particleSystem.Stop();
		}
	}
	
	public void DirectionUpdate(float direction)
	{
		
	}
}
