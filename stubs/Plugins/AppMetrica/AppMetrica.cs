// Stand-in for the AppMetrica analytics plug-in (an analytics service: plain stand-in). Records each event with its
// parameters and logs it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppMetrica
{
	private static AppMetrica _instance;

	public static AppMetrica Instance
	{
		get { return _instance ?? (_instance = new AppMetrica()); }
	}

	/// <summary>Every event reported, with its parameters (null when it had none).</summary>
	public readonly List<KeyValuePair<string, Hashtable>> Events = new List<KeyValuePair<string, Hashtable>>();

	public void ReportEvent(string message)
	{
		Events.Add(new KeyValuePair<string, Hashtable>(message, null));
		Debug.Log("AppMetrica event: " + message);
	}

	public void ReportEvent(string message, Hashtable parameters)
	{
		Events.Add(new KeyValuePair<string, Hashtable>(message, parameters));
		Debug.Log("AppMetrica event: " + message + " {" +
			string.Join(", ", parameters.Keys.Cast<object>().Select(k => k + "=" + parameters[k])) + "}");
	}
}
