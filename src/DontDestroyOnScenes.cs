/*
 * Keeps one instance alive across scene loads, as DontDestroy does, but destroys it as soon as a
 * scene loads whose name is not in _scenes. Later copies destroy themselves at Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class DontDestroyOnScenes : MonoBehaviour
{
    [SerializeField] private List<string> _scenes;

    private static DontDestroyOnScenes _instance;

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

	private void OnLevelWasLoaded(int level)
	{
		if (_scenes.Contains(Application.loadedLevelName))
		{
			return;
		}
		Destroy(gameObject);
	}
}
