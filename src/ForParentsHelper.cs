using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Downloads the parents' page data from the studio server into PlayerPrefs and posts the e-mail
/// subscription. Created on first use and kept across scenes.
/// </summary>
public class ForParentsHelper : MonoBehaviour
{
	private const string ServerName = "http://forparents.example:8080";
	private const string DataPath = "/forparents/data.json";
	private const string SubscribePath = "/forparents/subscribe";

	private static ForParentsHelper _instance;

	public string PrefKeyForParentsData = "ForParentsData";
	public string PrefKeySubscribed = "ForParentsSubscribed";
	public string PrefKeySubscribeEmail = "ForParentsSubscribeEmail";

	/// <summary>
	/// True once the download ended, whether or not it succeeded.
	/// </summary>
	public bool DownloadFinished { get; private set; }

	public static ForParentsHelper Instance
	{
		get
		{
			if (_instance == null)
			{
				var go = new GameObject("ForParentsHelper");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<ForParentsHelper>();
			}
			return _instance;
		}
	}

	public StoreType Store
	{
		get { return BuildConfigLoader.LoadConfiguration().Store; }
	}

	private void Start()
	{
		StartCoroutine(Download());
	}

	private IEnumerator Download()
	{
		var www = new WWW(ServerName + DataPath);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			PlayerPrefs.SetString(PrefKeyForParentsData, www.text);
			PlayerPrefs.Save();
		}
		else
		{
			Debug.LogWarning("For parents data was not loaded: " + www.error);
		}
		DownloadFinished = true;
	}

	/// <summary>
	/// Posts the e-mail kept under PrefKeySubscribeEmail; marks it subscribed once the server
	/// accepts it.
	/// </summary>
	public void Subscribe()
	{
		StartCoroutine(PostSubscribe(PlayerPrefs.GetString(PrefKeySubscribeEmail, string.Empty)));
	}

	private IEnumerator PostSubscribe(string email)
	{
		var form = new WWWForm();
		form.AddField("email", email);
		var www = new WWW(ServerName + SubscribePath, form);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			PlayerPrefs.SetInt(PrefKeySubscribed, 1);
			PlayerPrefs.Save();
		}
		else
		{
			Debug.LogWarning("Subscription failed: " + www.error);
		}
	}

	public static bool IsValidEmail(string email)
	{
		return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}

	/// <summary>
	/// Splits an image stored as two little-endian 16-bit sizes, width then height, followed by a
	/// PNG.
	/// </summary>
	public static Dictionary<string, object> DivideDimensionedPngToComponents(byte[] data)
	{
		var png = new byte[data.Length - 4];
		Array.Copy(data, 4, png, 0, png.Length);
		return new Dictionary<string, object>
		{
			{ "width", BitConverter.ToUInt16(data, 0) },
			{ "height", BitConverter.ToUInt16(data, 2) },
			{ "png", png }
		};
	}
}
