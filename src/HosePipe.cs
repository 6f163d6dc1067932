/*
 * Builds a skinned ribbon mesh for a hose plus a chain of physics bones, each a box-collider
 * rigidbody linked to the previous one by a spring-loaded, angle-limited hinge around Z. Rebuild
 * creates vertices, UVs, bind poses and blended bone weights; Spin returns early until bones
 * exist, so Rebuild must come first. Spin bends the chain by an equal angle per bone so the hose
 * wraps around the coil collider. BonesCount and NormalBoneSize derive the bone layout from the
 * hose length.
 */
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class HosePipe :MonoBehaviour
{
	[SerializeField]
	private CapsuleCollider _coil;
	
	[SerializeField]
    private float _spring = 10f;
	
	[SerializeField]
    private float _damper;
	
	[SerializeField]
    private float _minBounce;
	
	[SerializeField]
    private Vector3 _size = new Vector3(5, 0, 1);
	
					//Size of piece of hose (both mesh and collider)
	[SerializeField]
    private float _segmentSize = 0.1f;
	
					//Length of single bone
	[SerializeField]
    private float _boneSize = 0.4f;
	
	[SerializeField]
    private float _boneMass = 0.5f;
	
	[SerializeField]
    private float _angleLimit = 35;
	
	[SerializeField]
    private float _maxBounce = 0.8f;
	
	[HideInInspector]
	[SerializeField]
	private SkinnedMeshRenderer _meshRenderer;
	
	[HideInInspector]
	[SerializeField]
	private GameObject _bonesContainer;
	
	[HideInInspector]
	[SerializeField]
	private Transform[] bones;
	
					//Multiplier for magick force
	[SerializeField]
	private float _someMagick = 1.5f;
	
					//How far "bone's mind" extended (in bones' sizes)
	[SerializeField]
	private float _effectiveDistance = 1.5f;
	
	public int BonesCount
	{
		get
		{
			// The cast truncates: length 5 with bone size 0.4 gives 12 bones, not 12.5.
			return (int)(_size.x / _boneSize);
		}
	}

    public float NormalBoneSize
    {
        get
        {
            // Bones are stretched to fill the length exactly: 5 / 12 ≈ 0.417 per bone.
            return _size.x / BonesCount;
        }
    }

	[SerializeField]
	private float _spinCoeff = 0.5f;
	
	[SerializeField]
	private bool _spinAtStart = true;
	
	private void Start()
	{
		if (_spinAtStart)
		{
			Spin();
		}
	}
	
	/// <summary>
	/// Rotate hose around coil at startup to prevent golf-hose effect
	/// </summary>
	public void Spin()
	{
		if (bones == null) return;

		if (_coil == null) return;
	    
	    // The angle per bone is the fraction of one coil turn the hose covers, in degrees, split
	    // over the bones; the circumference uses the coil radius plus _spinCoeff times the
	    // thickness. Radius 1 and thickness 0 give 5 / 2π × 360 / 12 ≈ 23.9° per bone.
	    float angle = _size.x / ((_coil.radius + _size.y * _spinCoeff) * 2 * Mathf.PI) * 360 / BonesCount;
	    
		bones[0].localRotation = Quaternion.Euler(0, 0, angle);
		
		for (int i = 1; i < bones.Length; i++)
		{
			Transform bone = bones[i];
			Transform parentBone = bones[i - 1];
			
			// Bones are siblings under the container, so rotations build up: bone i ends up turned
			// (i + 1) × angle.
			bone.localRotation = parentBone.localRotation * Quaternion.Euler(0, 0, angle);
			
			// Each bone sits one NormalBoneSize along the previous bone's X axis, converted from
			// world to container space, so the chain stays joined as it curls.
			bone.localPosition = _bonesContainer.transform.worldToLocalMatrix * parentBone.localToWorldMatrix * new Vector4(NormalBoneSize, 0, 0, 1);
		}
	}
	
	//Generate mesh and setup bones
	public void Rebuild()
	{
		_meshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>() ?? gameObject.AddComponent<SkinnedMeshRenderer>();
		
		int length = (int)(_size.x / _segmentSize);
		
		float boundsSize = Camera.main.orthographicSize * 2;
		Vector2 texSize = new Vector2(_meshRenderer.sharedMaterial.mainTexture.width, _meshRenderer.sharedMaterial.mainTexture.height);

		// The thickness keeps the texture at its pixel height on screen: texture height / screen
		// height × visible height (2 × orthographic size of the main camera).
		_size.y = (texSize.y / Screen.height) * boundsSize;
		
		var vertices = new Vector3[length * 2];
		
		var uv = new Vector2[vertices.Length];
		
		for (int i = 0; i < vertices.Length; i++)
		{
			// Even i are the bottom row (y −0.5) and odd i the top row (+0.5); i / 2 is the
			// column, spread from 0 to 1 and scaled by _size.
			vertices[i] = Vector3.Scale(new Vector3((float)(i / 2) / (length - 1), i % 2 - 0.5f, 0), _size);
			
			// U repeats the texture along the hose at its on-screen pixel scale instead of
			// stretching it; V is 0 or 1 by row.
			uv[i] = (new Vector3(i / 2 / (length - 1f) * (_size.x / boundsSize * Screen.height / texSize.x), i % 2));
			Debug.Log(uv[i]);
		}
		
		// Indices in vertex order make a triangle strip that zig-zags between the two rows.
		var indices = new int[length * 2];
		
		for (int i = 0; i < indices.Length; i++)
		{
			indices[i] = i;
		}
		
		if (_bonesContainer)
		{
			// The old bones are removed at once so the new hierarchy replaces them.
			DestroyImmediate(_bonesContainer);
		}
		
		_bonesContainer = new GameObject("Bones");
		_bonesContainer.transform.parent = transform;
		_bonesContainer.transform.localPosition = Vector3.zero;
		
		var spring = new JointSpring { spring = _spring, damper = _damper };
		var angleLimits = new JointLimits { max = _angleLimit, min = -_angleLimit, maxBounce = _maxBounce, minBounce = _minBounce };
		
		int bonesCount = BonesCount;
        
        float boneSize = NormalBoneSize;
        
		bones = new Transform[bonesCount];
		Matrix4x4[] bindPoses = new Matrix4x4[bonesCount];
		
		for (int i = 0; i < bindPoses.Length; i++)
		{
			var bone = new GameObject("Bone" + i).transform;
			bone.gameObject.layer = gameObject.layer;
			
			bone.parent = _bonesContainer.transform;
			bone.localRotation = Quaternion.identity;
			// Bones sit at segment centres, for example 0.208, 0.625 and so on for size 0.417.
			bone.localPosition = new Vector3(boneSize * (i + 0.5f), 0, 0);
			
			var boxCollider = bone.gameObject.AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(boneSize, _size.y, _size.z);
			
			var rb = bone.gameObject.AddComponent<Rigidbody>();
			
			rb.mass = _boneMass;
			
			// Motion stays in the XY plane, turning only around Z like the hinge axis.
			rb.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			
			bones[i] = bone;
			
			// The bind pose maps hose-local space into this bone's rest space.
			bindPoses[i] = bone.worldToLocalMatrix * transform.localToWorldMatrix;
			
			if (i != 0)
			{
				var joint = bone.gameObject.AddComponent<HingeJoint>();
				
				joint.connectedBody = bones[i - 1].rigidbody;
				joint.axis = new Vector3(0, 0, 1);
				// The anchor is the bone's left end, where it meets the previous bone's right end.
				joint.anchor = new Vector3(-boneSize * 0.5f, 0, 0);
				
				joint.useSpring = true;
				joint.spring = spring;
                
				
				joint.limits = angleLimits;
				joint.useLimits = true;
			}
		}
		
		var weights = new BoneWeight[indices.Length];
		
		for (int i = 0; i < weights.Length; i++)
		{
            // Vertex x in bone units; k is the bone under it, clamped to the chain ends.
            float relativePosition = (vertices[i].x / boneSize);
			
			var weight = new BoneWeight();
			
			int k = Mathf.Clamp(Mathf.FloorToInt(relativePosition), 0, bones.Length - 1);
			
			float relativeSpace = relativePosition - k;
			
			for (int j = 0; j < 4; j++)
			{
				// Takes four consecutive bones around the vertex: k−2..k+1 in the left half of
				// bone k, k−1..k+2 in the right half. Slots outside the chain get weight 0.
				int index = k + j + (relativeSpace < 0.5 ? -1 : 0) - 1;
				
				if (index < 0 || index >= bones.Length)
				{
					switch (j)
					{
						case 0:
							weight.weight0 = 0;
							weight.boneIndex0 = 0;
							break;

						case 1:
							weight.weight1 = 0;
							weight.boneIndex1 = 0;
							break;

						case 2:
							weight.weight2 = 0;
							weight.boneIndex2 = 0;
							break;

						case 3:
							weight.weight3 = 0;
							weight.boneIndex3 = 0;
							break;
					}
				}
				else
				{
					switch (j)
					{
						
						case 0:
							// The weight falls linearly with distance from the bone centre, is
							// zero past _effectiveDistance, and is raised to _someMagick. At 1.2
							// bone units, bones −1..2 are used; bone 1 is 0.3 away, so (1.5 −
							// 0.3)^1.5 ≈ 1.31.
							weight.weight0 = _effectiveDistance - Mathf.Abs(relativePosition - 0.5f - index);
							weight.weight0 = weight.weight0 > 0 ? Mathf.Pow(weight.weight0, _someMagick) : 0;
							weight.boneIndex0 = index;
							
							break;

						case 1:
							weight.weight1 = _effectiveDistance - Mathf.Abs(relativePosition - 0.5f - index);
							weight.weight1 = weight.weight1 > 0 ? Mathf.Pow(weight.weight1, _someMagick): 0;
							weight.boneIndex1 = index;
							
							break;

						case 2:
							weight.weight2 = _effectiveDistance - Mathf.Abs(relativePosition - 0.5f - index);
							weight.weight2 = weight.weight2 > 0 ? Mathf.Pow(weight.weight2, _someMagick): 0;
							weight.boneIndex2 = index;
							
							break;

						case 3:
							weight.weight3 = _effectiveDistance - Mathf.Abs(relativePosition - 0.5f - index);
							weight.weight3 = weight.weight3 > 0 ? Mathf.Pow(weight.weight3, _someMagick): 0;
							weight.boneIndex3 = index;
							
							break;
					}
				}
			}
			
			// Scales the four weights to sum to 1, given that at least one is positive.
			float totalWeight = weight.weight0 + weight.weight1 + weight.weight2 + weight.weight3;
			
			weight.weight0 /= totalWeight;
			weight.weight1 /= totalWeight;
			weight.weight2 /= totalWeight;
			weight.weight3 /= totalWeight;
			
			weights[i] = weight;
		}
		
		var mesh = new Mesh 
		{ 
			vertices = vertices,
			boneWeights = weights,
			bindposes = bindPoses,
			uv = uv
		};
		
		mesh.SetTriangleStrip(indices, 0);
		
		mesh.RecalculateNormals();
		
		_meshRenderer.sharedMesh = mesh;
		_meshRenderer.bones = bones;
		// Bounds of twice the hose length in X and Y, centred at the origin, cover the hose as it
		// curls or swings.
		_meshRenderer.localBounds = new Bounds(Vector3.zero, new Vector3(_size.x * 2, _size.x * 2, 0));
	}
}
