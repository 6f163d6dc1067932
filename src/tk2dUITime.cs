using UnityEngine;

// Everything it can do that Time can't do...
public static class tk2dUITime {
	private static double lastRealTime = 0;
	/// <summary>
	/// Used until Init or the first Update replaces it.
	/// </summary>
	private static float _deltaTime = 1.0f / 60.0f;

	public static float deltaTime { get { return _deltaTime; } }
	
	public static void Init() {
		lastRealTime = Time.realtimeSinceStartup;
		_deltaTime = Time.maximumDeltaTime;
	}
	
	// Called once per frame at the beginning
	public static void Update() {
		float t = Time.realtimeSinceStartup;
		if (Time.timeScale < 0.001f) {
			// In the event that the time scale is near 0
			// we move time using the real elapsed time, clamped to 1/15 s
			_deltaTime = Mathf.Min(1.0f / 15.0f, (float)(t - lastRealTime));
		}
		else {
			// deltaTime is already clamped to maximumDeltaTime
			// need to divide by timeScale again to get unscaled time
			_deltaTime = Time.deltaTime / Time.timeScale;
		}
		
		// Stored every frame so a near-zero time scale measures only one frame of real time.
		lastRealTime = t;
	}
}
