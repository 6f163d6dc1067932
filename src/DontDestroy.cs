/*
 * Keeps the first instance alive across scene loads, moved to the root of the hierarchy, and
 * destroys any later copy.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour 
{
	private static DontDestroy _instance;
	
	private void Start()
	{
		if (_instance)
		{
			Destroy(this.gameObject);
		}
		else
		{
			_instance = this;
			transform.parent = null;
			DontDestroyOnLoad(this.gameObject);
		}
	}
}
