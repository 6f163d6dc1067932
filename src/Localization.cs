/*
 * Holds the game's localized strings as key/value dictionaries filled from XML text assets under
 * Resources. The singleton's constructor picks the system language, falls back to English when
 * that is Unknown or has no resource, then loads that language into Strings and English into
 * Defaults. Get reads Strings, then Defaults, then returns the key itself; Set and each load raise
 * OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Localization
{
	public Dictionary<string, string> Strings;

	public Dictionary<string, string> Defaults;

	public static readonly Localization Instance = new Localization();

	private static Localization _instance;
    private string _localizationPath;

	private string _currentLocalization;

    public static Action OnChanged;

    protected Dictionary<string, string> _localesDictionary;

	public string Name { get; private set; }
	
	public string Title { get; private set; }
	
	public string ForParentsOnlinePage { get; private set; }
	
	public string ForParentsOfflinePage { get; private set; }
	
	public string ExitText { get; private set; }

    public string CurrentLocalization
    {
        get { return _currentLocalization; }
        set { _currentLocalization = value; }
    }

    public static string Current
    {
        get { return Instance._currentLocalization; }
    }

    private Localization()
	{
		_localizationPath = "Xml/Localization/";

		Dictionary<string, string> locDic = new Dictionary<string, string>();
		locDic.Add("German", "de");
		locDic.Add("Dutch", "nl");
		locDic.Add("English", "en");
		locDic.Add("Spanish", "es");
		locDic.Add("French", "fr");
		locDic.Add("Italian", "it");
		locDic.Add("Japanese", "ja");
		locDic.Add("Korean", "ko");
		locDic.Add("Portuguese", "pt");
		locDic.Add("Russian", "ru");
		locDic.Add("Swedish", "sv");
		locDic.Add("Chinese", "zh-Hans");
		locDic.Add("Thai", "th");
		locDic.Add("Arabic", "ar");
		_localesDictionary = locDic;

	    if (_currentLocalization == null)
	    {
	        _currentLocalization = Application.systemLanguage.ToString();
	    }
        // GetXmlData loads the resource at the language path; null means no asset exists there.
        if (_currentLocalization == "Unknown" || GetXmlData(_localizationPath + _currentLocalization) == null)
        {
            _currentLocalization = "English";
        }
		Strings = new Dictionary<string, string>();
		LoadLocalization(_currentLocalization, ref Strings);
		Defaults = new Dictionary<string, string>();
		LoadLocalization("English", ref Defaults); 
	}

    public Dictionary<string, string> GetLocales()
    {
        return _localesDictionary;
    }

    public string GetLocaleId()
    {
        // Throws KeyNotFoundException when the current language is not one of the listed names.
        return _localesDictionary[_currentLocalization];
    }

    public static string Get(string key)
	{
		Dictionary<string, string> strings = Instance.Strings;
		if (!strings.ContainsKey(key))
		{
			if (!Instance.Defaults.ContainsKey(key))
			{
				// A key missing from both tables is returned as is, so an untranslated key shows
				// its own text.
				return key;
			}
			return Instance.Defaults[key];
		}
		return strings[key];
	}

	public static void Set(string key, string value)
	{
		// Only Strings changes; Defaults keeps the English value.
		Instance.Strings[key] = value;
        if (OnChanged != null)
            OnChanged();
	}

    private TextAsset GetXmlData(string fileName)
    {
        var dataXml = (TextAsset)Resources.Load(fileName);
        Resources.UnloadUnusedAssets();
        return dataXml;
    }

    public void LoadLocalization(string localization)
	{
		// Clearing first drops keys the new language lacks; otherwise they would keep the old
		// language's text instead of falling back to Defaults.
		Strings.Clear();
		LoadLocalization(localization, ref Strings);
	}

	public void LoadLocalization(string localization, ref Dictionary<string, string> Strings)
	{
		// Loads every text asset in the language's folder; a key repeated in a later file
		// overwrites the earlier value.
		var files = Resources.LoadAll<TextAsset>(_localizationPath + localization);
        Resources.UnloadUnusedAssets();

        foreach (var file in files)
		    DoLoadLocalization(file.text, ref Strings);

        if (OnChanged != null)
            OnChanged();
	}

	public void DoLoadLocalization(string data, ref Dictionary<string, string> Strings)
	{
		XmlDocument xmlDocument = new XmlDocument();
		// A null resolver stops the parser from fetching external resources such as DTDs.
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(data);
		foreach (XmlNode language in xmlDocument.GetElementsByTagName("language"))
		{

			if (language.Attributes == null) continue;
		
			foreach (XmlAttribute attribute in language.Attributes)
            {
                // Every attribute of each language element becomes an entry keyed by its name, so
                // the name attribute itself is stored too.
                Strings[attribute.Name] = attribute.Value;
            }
			var nameAttribute = language.Attributes["name"];
			if (nameAttribute != null)
			{
				Name = nameAttribute.Value;
			}
		}
	}
}
