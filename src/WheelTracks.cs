/*
 * Leaves particle tracks under wheels. Start clones the _track prefab twice for each listed wheel,
 * and each Update moves both clones to the bottom of their wheel. Emission is off while tracks are
 * disabled by the configured scene messages or while horizontal speed is below
 * _tracksInitiationVelocity, and on otherwise. Wheels need a CircleCollider2D in 2D mode or a
 * WheelCollider otherwise. The prefab needs a ParticleSystem, and this object needs the matching
 * rigidbody.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class WheelTracks : MonoBehaviour {

	[SerializeField] private bool _2D;
	[SerializeField] private GameObject _track;
	[SerializeField] private GameObject _floor;

	[SerializeField] private List<GameObject> _wheels = new List<GameObject>();

	[SerializeField] private float _offsetFromFloor = 0.27f;
	[SerializeField] private float _backWheelOffset = 0.04f;
	[SerializeField] private float _tracksInitiationVelocity = 0.1f;
	[SerializeField] private float _zOffset = 0.5f;
	[SerializeField] private string _enableTrackMessage;
	[SerializeField] private string _disableTrackMessage;
	/// <summary>
	/// Maps each wheel to its two clones: index 0 sits at the contact point, and index 1 is raised
	/// by _backWheelOffset.
	/// </summary>
	private Dictionary<GameObject, List<GameObject>> _wheelAndTrucks  = new Dictionary<GameObject, List<GameObject>>();
	private bool _trackDisable;
	private float _radius;
	private GameObject _car;

    private void OnEnable()
    {
        // Each subscription is made only when its message name is non-null.
        if (_enableTrackMessage != null)
            SceneMessenger.Instance.Subscribe(_enableTrackMessage, EnableTrack);
        if (_disableTrackMessage != null)
            SceneMessenger.Instance.Subscribe(_disableTrackMessage, DisableTrack);
    }

    private void OnDisable()
    {
        SceneMessenger.Instance.Unsubscribe(this);
    }

    private void OnDestroy()
    {
        SceneMessenger.Instance.Unsubscribe(this);
    }

    private void EnableTrack(SceneMessage message)
    {
        _trackDisable = false;
    }

    private void DisableTrack(SceneMessage message)
    {
        _trackDisable = true;
    }

	void Start () {
		_car = gameObject;

		foreach (var wheel in _wheels)
		{
			var t = Instantiate(_track) as GameObject;
			var list = new List<GameObject>();
			t.transform.position = new Vector3(wheel.transform.position.x, _floor.transform.position.y + _offsetFromFloor, wheel.transform.position.z + _zOffset);
			list.Add(t);
			
			t = Instantiate(_track) as GameObject;
			t.transform.position = new Vector3(wheel.transform.position.x, _floor.transform.position.y + _offsetFromFloor + _backWheelOffset ,  wheel.transform.position.z+ _zOffset);
			list.Add(t);
			// A wheel listed twice makes Dictionary.Add throw, so wheels later in the list get no
			// clones.
			_wheelAndTrucks.Add(wheel, list);
		}
	}

	void Update () {
		foreach (var keyValuePair in _wheelAndTrucks)
		{
			var gos = keyValuePair.Value;			
			var wheel = keyValuePair.Key;

			if (_2D)
			{
				_radius = wheel.GetComponent<CircleCollider2D>().radius;
				// Assigning a Vector2 to a position sets z to 0, so in 2D mode the clones sit on
				// the z = 0 plane.
				gos[0].transform.position  = new Vector2(wheel.transform.position.x, wheel.transform.position.y - wheel.GetComponent<CircleCollider2D>().radius);
				gos[1].transform.position  = new Vector2(wheel.transform.position.x, wheel.transform.position.y - wheel.GetComponent<CircleCollider2D>().radius + _backWheelOffset);
			}

			if (!_2D)
			{
				_radius = wheel.GetComponent<WheelCollider>().radius;
				gos[0].transform.position  = new Vector3(wheel.transform.position.x , wheel.transform.position.y - wheel.GetComponent<WheelCollider>().radius , wheel.transform.position.z);
				// The second clone keeps the z set in Start (wheel z plus _zOffset), while the
				// first clone follows the wheel's z.
				gos[1].transform.position  = new Vector3(wheel.transform.position.x , wheel.transform.position.y - wheel.GetComponent<WheelCollider>().radius + _backWheelOffset , gos[1].transform.position.z);
			}
		}

		// Positions are updated above even while tracks are disabled, and the disabled flag takes
		// priority over speed.
		if (_trackDisable)
		{
			foreach (var keyValuePair in _wheelAndTrucks)
			{
				var gos = keyValuePair.Value;

				gos[0].GetComponent<ParticleSystem>().enableEmission = false;
				gos[1].GetComponent<ParticleSystem>().enableEmission = false;
			}
			return;
		}

		// Only the x component counts, and its sign is ignored. With the 0.1 default, -0.05 turns
		// emission off and -0.3 turns it on.
		var velocity = _2D ? _car.rigidbody2D.velocity.x : _car.rigidbody.velocity.x;

		if (Mathf.Abs(velocity) < _tracksInitiationVelocity)
		{
			foreach (var keyValuePair in _wheelAndTrucks)
			{
				var gos = keyValuePair.Value;
				
				gos[0].GetComponent<ParticleSystem>().enableEmission = false;
				gos[1].GetComponent<ParticleSystem>().enableEmission = false;
			}
		}
		else{
			foreach (var keyValuePair in _wheelAndTrucks)
			{
				var gos = keyValuePair.Value;
				
				gos[0].GetComponent<ParticleSystem>().enableEmission = true;
				gos[1].GetComponent<ParticleSystem>().enableEmission = true;
			}
		}
	}
}
