/*
 * Drives one wheel's visual mesh from the WheelCollider on its parent. Each frame it drops the
 * mesh to the ground contact and spins it by the collider's rpm, or by a fixed step per frame when
 * acceleration mode is on. The "acceleration" scene message switches the mode. Update does nothing
 * until Start has built the WheelData it reads.
 */
using System;
using UnityEngine;

public class WheelController : MonoBehaviour {
	
	private WheelCollider _wheelCollider;
	
	private GameObject _car;

	private WheelData _wData;
	
	public float WheelOffset = 0.04f;
	public float WheelRadius = 0.22f;
	public float WheelBack = 0.0f;
	
	public bool NoRotate = false;
	public bool NoAcceleration = true;
	public bool NoDamper = false;
	public float Accelerate = 20.0f;
    [SerializeField] private float _rpmCoeff = 2f;

    private void OnEnable()
    {
        SceneMessenger.Instance.Subscribe("acceleration", Acceleration);
    }

    private void OnDisable()
    {
        SceneMessenger.Instance.Unsubscribe(this);
    }

    private void OnDestroy()
    {
        SceneMessenger.Instance.Unsubscribe(this);
    }

	void Start () {
        _wheelCollider = (WheelCollider)gameObject.transform.parent.gameObject.collider;
		// The car is the grandparent, so any value set through Car before Start is replaced here.
		_car = gameObject.transform.parent.parent.gameObject;

		_wData = new WheelData();
		_wData.WheelTransform = gameObject.transform;
		_wData.Col = _wheelCollider;
		_wData.WheelStartPos = gameObject.transform.localPosition;
	}
	
	void Update () {
		if (_wData == null || _wData.Col == null) return;

		var _deltaTime = Time.deltaTime;
		var _datum = _wData;
		WheelHit _hit;
		var wheelLP = _datum.WheelTransform.localPosition;
		
		if (_wData.Col.GetGroundHit(out _hit)) {
			Vector3 _lUp = _car.transform.up;
			// Places the mesh centre WheelRadius plus WheelBack above the contact point, measured
			// along the car's up axis.
			wheelLP.y -= Vector3.Dot(_datum.WheelTransform.position - _hit.point, _lUp) - WheelRadius - WheelBack; 			 		
		}
		
		if (!NoDamper)
			_datum.WheelTransform.localPosition = wheelLP;
		
		if (!NoRotate) {
			// Multiplying rpm by 6 gives degrees per second (360/60). At 100 rpm and a 0.02 s
			// frame this adds 12 degrees, and Repeat keeps the result within 0..360.
			_datum.Rotation = Mathf.Repeat(_datum.Rotation + _deltaTime * _datum.Col.rpm * 6, 360);
			_datum.WheelTransform.localRotation = Quaternion.Euler(0, 270, -_datum.Rotation * _rpmCoeff);
		}

		// Runs after the rpm spin and overwrites its rotation, adding Accelerate degrees per frame
		// in the sign of rpm, without _rpmCoeff.
		if (!NoAcceleration) {
			int _accelerationSign = _wData.Col.rpm >= 0 ? 1 : -1;
			_wData.Rotation = Mathf.Repeat(_wData.Rotation + _accelerationSign * Accelerate, 360);
			_wData.WheelTransform.localRotation = Quaternion.Euler(0, 270, -_wData.Rotation);
		}

	}

    /// <summary>
    /// A null message toggles the mode. Otherwise Data must be a boxed bool, or the cast throws.
    /// </summary>
    public void Acceleration(SceneMessage message)
    {
        if (message == null)
        {
            NoAcceleration = !NoAcceleration;
        }
        else
        {
            NoAcceleration = (bool) message.Data;
        }
    }

    public GameObject Car
	{
		set { _car = value; }
	}

	private void FixedUpdate()
	{
	}

	private class WheelData {
       public float Rotation;
  	   public Transform WheelTransform;
	   public Vector3 WheelStartPos;
	   public WheelCollider Col;
    }
}
