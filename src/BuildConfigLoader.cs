/*
 * Loads the build config collection and the user settings from Resources into static caches, and
 * picks the active configuration from them. The static Load methods load lazily and keep the first
 * non-null result. Awake falls back to the inspector references when Resources has no asset, then
 * spawns the collection's DontDestroyObjects once under a "[GlobalObjects]" object.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class BuildConfigLoader : MonoBehaviour
{
	[SerializeField]
	public BuildConfigCollection ConfigCollection;
	private static BuildConfigCollection _configCollection;

	[SerializeField]
	public UserSettings UserSettings;
	private static UserSettings _userSettings;
	// Use this for initialization

	void Awake ()
	{
		// The count includes this instance; DestroyImmediate(this) removes only the extra
		// component, not its GameObject.
		if (FindObjectsOfType<BuildConfigLoader> ().Count () > 1)
		{
			Debug.LogError ("Build config loader alredy exist!");
			DestroyImmediate (this);

			return;
		}

		if (LoadCollection () == null)
		{
			_configCollection = ConfigCollection;
		}

		if (LoadUserSettings () == null)
		{
			_userSettings = UserSettings;
		}

		// A collection must come from Resources or the inspector, because _configCollection is
		// dereferenced here; the name lookup keeps the objects from being spawned twice.
		if (_configCollection.DontDestroyObjects.Count > 0
			&& GameObject.Find ("[GlobalObjects]") == null)
		{
			var parent = new GameObject ();
			parent.AddComponent<DontDestroy> ();

			parent.name = "[GlobalObjects]";

			foreach	(var obj in _configCollection.DontDestroyObjects)
			{
				var go = (GameObject) Instantiate (obj);
				go.transform.parent = parent.transform;
				go.transform.localPosition = Vector3.zero;
				go.SetActive (true);
			}
		}
	}

	public static BuildConfigCollection LoadCollection ()
	{
		if (!_configCollection)
		{
			_configCollection = Resources.Load<BuildConfigCollection> ("BuildConfig");
		}

		return _configCollection;
	}

	public static UserSettings LoadUserSettings ()
	{
		if (!_userSettings)
		{
			_userSettings = Resources.Load<UserSettings> ("UserConfig");
		}

		return _userSettings;
	}

	public static BuildConfigCollection.BuildConfiguration LoadConfiguration ()
	{
		var collection = LoadCollection ();

		if (collection == null)
		{
			return null;
		}

		var userSettings = LoadUserSettings ();

		if (userSettings == null)
		{
			return null;
		}

		// Copies the user's selection into the collection so that GetCurrentConfiguration reads
		// it.
		collection.CurrentConfigIndex = userSettings.CurrentConfigIndex;

		var config = collection.GetCurrentConfiguration ();

		if (config == null)
		{
			return null;
		}

		var test = true;
		test &= config.Platform == CustomBuildTarget.Android;
		test &= config.Platform == CustomBuildTarget.Android;

		// A configuration for any platform other than Android logs an error and asks the
		// application to quit.
		if (!test)
		{
			Debug.LogError ("Big trouble wrong platform!");
			Application.Quit ();
		}

		return config;
	}
}
