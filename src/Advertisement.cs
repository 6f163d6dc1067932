/*
 * Fetches a banner description in Start by posting the store, language, operating system and
 * device, then takes an image path and a store-specific link from the returned XML and downloads
 * the image. Once both are present, OnGUI draws the texture as a borderless button in the chosen
 * screen corner. A click does not open the link itself: it sends MathUnlocker.ShowMessage through
 * SceneMessenger. The URL is opened and logged only when RemoveProtectionMessage comes back with
 * this component as sender.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Collections;

public class Advertisement : MonoBehaviour
{
    private enum AdvPosition
    { 
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }

    private const string ServerName = "http://banner.example:8080";

    private WWW _wwwAdv;
    private WWW _wwwImage;
    private Texture2D _advTexture;
    [SerializeField]
    private bool _forceSizeOnIphone;
    private string _url;
    private string _urlGaLink;
    private bool _isCompleteLoading;
    /// <summary>
    /// Replaced by the image attribute of the chosen XML node before the image is requested.
    /// </summary>
    private string _imagePath = "deadbeef";


    [SerializeField]
    private float _size = 0.33f;

    [SerializeField]
    private AdvPosition _advPosition = AdvPosition.RightTop;

    private void Start()
    {
        var config = BuildConfigLoader.LoadConfiguration();
        var myForm = new WWWForm();
        myForm.AddField("store", config.Store.ToString());
		myForm.AddField("language", Application.systemLanguage.ToString());
		myForm.AddField("system", SystemInfo.operatingSystem);
		myForm.AddField("device", SystemInfo.deviceModel);
		gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
		// In the editor a debug query flag is added to the request URL.
		StartCoroutine(LoadAdv(String.Concat(ServerName, "/adv2/",config.BannerID,Application.isEditor ? "?debug=true" : string.Empty), myForm));

	}

	protected void OnEnable()
	{
		SceneMessenger.Instance.Subscribe(MathUnlocker.RemoveProtectionMessage, OpenAdv);
	}

	protected void OnDisable()
	{
		SceneMessenger.Instance.Unsubscribe(MathUnlocker.RemoveProtectionMessage, OpenAdv);
	}

	protected void OnDestroy()
	{
		SceneMessenger.Instance.Unsubscribe(MathUnlocker.RemoveProtectionMessage, OpenAdv);
	}

	IEnumerator LoadAdv(String url, WWWForm form)
	{
		_wwwAdv = new WWW(url, form);
		yield return _wwwAdv;
		// Any network error ends loading quietly, and no banner is shown.
		if (_wwwAdv == null || (!string.IsNullOrEmpty(_wwwAdv.error)))
		{
			yield break;
		}
		var config = BuildConfigLoader.LoadConfiguration();
		var document = new XmlDocument();
		document.LoadXml(_wwwAdv.text);
		var advNodeList = document.GetElementsByTagName("adv");
		// Each element node overwrites the image path and link, so the last usable node wins; a
		// node without the image attribute for this resolution ends loading entirely.
		foreach (XmlNode node in advNodeList)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlAttribute xmlAttribute = null;
			// Screens of at least 2048 by 1536 read the high-resolution image attribute; all
			// others read the standard one.
			if (Screen.width >= 2048 && Screen.height >= 1536)
			{
				if (node.Attributes != null)
				{
					xmlAttribute = node.Attributes["imageipadhd"];
				}
			}
			else if (node.Attributes != null)
			{
				xmlAttribute = node.Attributes["imageipad"];
			}
			if (xmlAttribute == null)
			{
				yield break;
			}
			_imagePath = xmlAttribute.Value;
			if (node.Attributes != null)
			{
				var linkAttrib = string.Empty;
				// iOS reads "link", Google reads "android", and any other store reads the
				// attribute named by its enum value in lower case.
				switch (config.Store)
				{
					case StoreType.iOS: linkAttrib = "link"; break;
					case StoreType.Google: linkAttrib = "android"; break;
					default:
						linkAttrib = config.Store.ToString().ToLower();
						break;
				}
				xmlAttribute = node.Attributes[linkAttrib];
				// Without a link attribute the URL stays as it was; if it was never set, OnGUI
				// draws nothing.
				if (xmlAttribute != null)
				{
					_url = xmlAttribute.Value;
					_urlGaLink = node.Attributes["galink"].Value;
				}
				AssetsCore.EventTracker.Log("Banner Viewed: " + node.Attributes["galink"].Value);
			}
		}
		_wwwImage = new WWW(ServerName + _imagePath);
		yield return _wwwImage;
		try
		{
			if (string.IsNullOrEmpty(_wwwImage.error))
			{
				_advTexture = _wwwImage.texture;
			}
		}
		catch (Exception)
		{
			yield break;
		}
		// Reached even when the image request reports an error; OnGUI still checks that a texture
		// exists.
		_isCompleteLoading = true;
	}

	protected void OnGUI()
	{
		if (!_isCompleteLoading || !_advTexture || String.IsNullOrEmpty(_url))
		{
			return;
		}
		float width = _advTexture.width;
		float height = _advTexture.height;
		// On iPhone the texture is drawn at its pixel size unless _forceSizeOnIphone is set.
		// Elsewhere it is scaled to _size of the screen height, capped at its pixel size. Example:
		// a 400×200 texture on a 600-high screen with 0.33 gives 198 high and 396 wide.
		if (Application.platform != RuntimePlatform.IPhonePlayer || _forceSizeOnIphone)
		{
			var imageAspect = (float) _advTexture.width/_advTexture.height;
			width = _size*imageAspect*Screen.height;
			height = _size*Screen.height;
			width = Mathf.Min(width, _advTexture.width);
			height = Mathf.Min(height, _advTexture.height);
		}
		// GUI rects start at the top-left, so right and bottom placement subtract the banner size
		// from the screen size.
		if (_advPosition == AdvPosition.RightTop)
		{
			if (GUI.Button(new Rect(Screen.width - width, 0, width, height), _advTexture, new GUIStyle()))
			{
				OpenAdv();
			}
		}
		if (_advPosition == AdvPosition.LeftTop)
		{
			if (GUI.Button(new Rect(0, 0, width, height), _advTexture, new GUIStyle()))
			{
				OpenAdv();
			}
		}
		if (_advPosition == AdvPosition.RightBottom)
		{
			if (GUI.Button(new Rect(Screen.width - width, Screen.height - height, width, height), _advTexture,
			               new GUIStyle()))
			{
				OpenAdv();
			}
		}
		if (_advPosition == AdvPosition.LeftBottom)
		{
			if (GUI.Button(new Rect(0, Screen.height - height, width, height), _advTexture,
			               new GUIStyle()))
			{
				OpenAdv();
			}
		}
	}

	/// <summary>
	/// Only the message whose sender is this instance opens the link, so other banners ignore it.
	/// </summary>
	protected void OpenAdv(SceneMessage m)
	{
		if (m.Sender == this)
		{
			Application.OpenURL(_url);
			AssetsCore.EventTracker.Log("Open Adv URL: " + _urlGaLink);
		}
	}

	protected void OpenAdv()
	{
		SceneMessenger.Instance.Send(MathUnlocker.ShowMessage, this);
	}
}
