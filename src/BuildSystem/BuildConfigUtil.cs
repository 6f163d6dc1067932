/*
 * Keeps per-user build choices in UserSettings and exposes read helpers in BuildConfigUtil. Config
 * reruns LoadConfiguration on every access, so the selected index is applied again each time. Get
 * reads the selected configuration and Global reads the collection-wide settings; both return
 * defValue when nothing loads.
 */
using System;
using UnityEngine;

[Serializable]
public class UserSettings : ScriptableObject
{
    public bool DevelopmentBuild;
	[SerializeField] protected string _buildTime;

	public int CurrentConfigIndex = -1;

	public bool SwitchPlatform = true;
	public bool Build = true;
	public bool RunAfterBuild = true;
	public bool AddTimeToPath = true;

	/// <summary>
	/// The time is stored as text in the dd-MM-yyyy HH:mm:ss pattern, and ParseExact throws if
	/// _buildTime does not match it.
	/// </summary>
	public DateTime BuildDateTime
        {
            // hours -1 because timezone
            get { return DateTime.ParseExact(_buildTime, "dd-MM-yyyy HH:mm:ss", null); }
            set { _buildTime = value.AddHours(-1).ToString("dd-MM-yyyy HH:mm:ss"); }
        }
}

namespace BuildSystem
{

public static class BuildConfigUtil
{
	public static BuildConfigCollection.BuildConfiguration Config
	{
		get { return BuildConfigLoader.LoadConfiguration (); }
	}

	public static string Get (string key, string defValue = "")
	{
		var config = Config;

		return config != null ? config.Get (key, defValue) : defValue;
	}

	public static string Global (string key, string defValue = "")
	{
		var config = BuildConfigLoader.LoadCollection ();

		return config != null ? config.Get (key, defValue) : defValue;
	}

	public static bool DevelopmentBuild
	{
    	get
    	{
        	// A missing UserConfig asset makes this call fail, and any exception reads as false.
        	try
        	{
            	return BuildConfigLoader.LoadUserSettings().DevelopmentBuild;
        	}
        	catch (Exception)
        	{
            	return false;
        	}
    	}
	}
}
}
