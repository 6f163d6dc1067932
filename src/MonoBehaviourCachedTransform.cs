using UnityEngine;

/// <summary>
/// MonoBehaviour whose transform is looked up once and cached.
/// </summary>
public class MonoBehaviourCachedTransform : MonoBehaviour
{
	private Transform _cachedTransform;

	public new Transform transform
	{
		get
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = base.transform;
			}
			return _cachedTransform;
		}
	}
}
