/*
 * Moves this object along x by the camera's offset times Ratio, measured from its own start
 * position. Ratio 0.5 trails half the camera's travel, and Ratio 1 moves with it.
 */
using UnityEngine;

public class ParallaxLayout : MonoBehaviourCachedTransform {

	public float Ratio = 1.0F;

	private Vector3 _startPosition;

	protected void Awake() {
		_startPosition = transform.position;
	}

	public void OnEnable() {
		Ortho2dCamera.OnMoveCamera += OnMoveCamera;
	}

	public void OnDisable() {
		Ortho2dCamera.OnMoveCamera -= OnMoveCamera;
	}

	public void OnDestroy() {
		Ortho2dCamera.OnMoveCamera -= OnMoveCamera;
	}

	private void OnMoveCamera(Vector3 delta) {
		var overpos = transform.position;
		overpos.x = delta.x * Ratio + _startPosition.x;
		transform.position = overpos;
	}
}
