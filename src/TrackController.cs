/*
 * Scrolls a track mesh's main texture in step with a wheel collider's rpm, so the track appears to
 * run with the wheel. Start sets the texture to repeat and finds the collider, and FixedUpdate
 * shifts the offset every physics step. A SkinnedMeshRenderer, when present, is used instead of
 * the MeshRenderer.
 */
using UnityEngine;

public class TrackController : MonoBehaviour {

	[SerializeField] private GameObject _wheel;
	[SerializeField] private float _freeCoef;

    [SerializeField] private bool _isSkinnedMeshRender;
	private MeshRenderer _meshRenderer;
	private WheelCollider _wheelCollider;
	private SkinnedMeshRenderer _skinnedMeshRenderer;

	protected void Awake(){
		_meshRenderer = GetComponent<MeshRenderer>();
		_skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
	}

	/// <summary>
	/// Setting the wrap mode through sharedMaterial affects every object using that material.
	/// Repeat wrap lets offsets beyond 0..1 still tile.
	/// </summary>
	void Start () {
        if (_skinnedMeshRenderer) {
            _skinnedMeshRenderer.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
        }
        else {
            _meshRenderer.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
        }
		_wheelCollider = (WheelCollider)_wheel.transform.collider;
	}

	void FixedUpdate() {

	    Vector2 _textureOffset;
        if (_skinnedMeshRenderer) {
            _textureOffset = _skinnedMeshRenderer.sharedMaterial.mainTextureOffset;
        }
        else {
            _textureOffset = renderer.sharedMaterial.mainTextureOffset;
        }
	        var _delta = Time.fixedDeltaTime;
            var _newOffset = _textureOffset.x;
	        // Taking one off or adding one stops the offset growing without bound, and with repeat
	        // wrap the look is unchanged.
	        if (_newOffset >= 1) {
	            _newOffset--;
	        }
	        if (_newOffset <= -1) {
	            _newOffset++;
	        }
	        // For example, rpm 60, a 0.02 s step, radius 0.5 and _freeCoef 1 move the offset by
	        // 0.6 each step, opposite to the sign of rpm.
	        _newOffset -= _wheelCollider.rpm*_delta*_wheelCollider.radius*_freeCoef;
        if (_skinnedMeshRenderer) {
            _skinnedMeshRenderer.sharedMaterial.mainTextureOffset = new Vector2(_newOffset, 0.0f);
	    }
	    else {
	        // The y offset is always reset to 0.
	        renderer.sharedMaterial.mainTextureOffset = new Vector2(_newOffset, 0.0f);
        }
	}
}
