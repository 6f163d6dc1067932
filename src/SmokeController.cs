/*
 * Turns emission of this object's particle system on when CarEngine raises OnEngineStart and off
 * on OnEngineStop. The handlers are attached in OnEnable and detached in OnDisable and OnDestroy.
 */
using UnityEngine;

public class SmokeController : MonoBehaviour 
{
	private ParticleSystem _particleSystem;

	private void Start()
	{
		_particleSystem = gameObject.GetComponent<ParticleSystem>();
		
		if (particleSystem == null)
			return;
		
		// Emission stays off until the first engine-start event.
		_particleSystem.enableEmission = false;		
	}

	private void OnEnable()
	{
		CarEngine.OnEngineStart += OnEngineStart;		
		CarEngine.OnEngineStop += OnEngineStop;
	}
	
	private void OnDestroy()
	{
		CarEngine.OnEngineStart -= OnEngineStart;				
		CarEngine.OnEngineStop -= OnEngineStop;		
	}
	
	private void OnDisable()
	{
		CarEngine.OnEngineStart -= OnEngineStart;				
		CarEngine.OnEngineStop -= OnEngineStop;		
	}
	
	private void OnEngineStart()
	{
		if (particleSystem == null)
			return;

		_particleSystem.enableEmission = true;
	}
	
	private void OnEngineStop()
	{
		if (particleSystem == null)
			return;

		_particleSystem.enableEmission = false;		
	}	
}
