/*
 * Runs a developer panel that survives scene loads and is kept only in development builds. It
 * reads the build settings, the current tk2d platform and the locale list, and shows them as text
 * and toggles. The user can switch platform or locale, which rebuilds assets as needed and reloads
 * the level. Each write-only property stores its value and at once redraws its part of the panel.
 * Showing the window disables EasyTouch input, and hiding it enables input again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DevToolsController : MonoBehaviour
{
    public GameObject TogglePrefab;
    public GameObject LocalizationGO;
    public GameObject ActivateButton;
    public GameObject DevToolsWindow;

    protected UserSettings _userSettings;
    protected bool _isShown;
    protected DateTime _buildTime;
    protected string _platform;
    protected Dictionary<string, string> _locales;
    protected string _currentLocale;

    /// <summary>
    /// True while CollectData fills the panel. ChangePlatform and ChangeLocalization return early
    /// while it is set, so setting the first toggle states does not switch platform, load a locale
    /// or reload the level.
    /// </summary>
    private bool _collectingData = true;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // The window is made visible for CollectData and hidden again by the following toggle, so
        // it always ends hidden and ToggleEasyTouch re-enables EasyTouch.
        if (!DevToolsWindow.activeSelf)
        {
            ToggleDevToolsWindow();
        }
        CollectData();
        ToggleDevToolsWindow();
        // Outside development builds the whole panel is destroyed, after its data was read.
        if(!_userSettings.DevelopmentBuild)
        {
            Destroy(gameObject);
        }

        // The layout is sized for a screen 1024 pixels wide; on a 2048-pixel screen both the
        // window and the activation button are scaled by 2.
        if (Screen.width > 1024)
        {
            var scale = Screen.width/1024f;
            DevToolsWindow.transform.localScale *= scale;
            ActivateButton.transform.localScale *= scale;
        }
    }

    private void CollectData()
    {
        _collectingData = true;
        _userSettings = BuildConfigLoader.LoadUserSettings();
        Platfrom = tk2dSystem.CurrentPlatform;
        BuildTime = _userSettings.BuildDateTime;
        Locales = Localization.Instance.GetLocales();
        _collectingData = false;
    }

    public void ToggleDevToolsWindow()
    {
        DevToolsWindow.SetActive(!DevToolsWindow.activeSelf);
        _isShown = DevToolsWindow.activeSelf;
        ToggleEasyTouch();
    }

    /// <summary>
    /// While the window is shown, EasyTouch is disabled so that touches on the panel do not reach
    /// the game; hiding the window enables it again. Nothing happens when no EasyTouch instance
    /// exists.
    /// </summary>
    protected void ToggleEasyTouch()
    {
        if(EasyTouch.instance == null)
        {
            return;   
        }
        if(!_isShown)
        {
            EasyTouch.SetEnabled(true);
        }
        else if(EasyTouch.instance)
        {
            EasyTouch.SetEnabled(false);
        }
    }

    public DateTime BuildTime
    {
        set
        {
            _buildTime = value;
            SetBuildTime();
        }
    }

    private void SetBuildTime()
    {
        var buildTimeText = transform.FindChild("Panel").FindChild("BuildTime").FindChild("Value").GetComponent<Text>();
        if (buildTimeText == null)
        {
            return;
        }
        // Day-month-year with 24-hour time. The same text is copied onto the activation button's
        // label.
        buildTimeText.text = _buildTime.ToString("dd-MM-yyyy HH:mm:ss");
        ActivateButton.GetComponentInChildren<Text>().text = buildTimeText.text;
    }

    public string Platfrom
    {
        set
        {
            _platform = value;
            SetCurrentPlatformCheckbox();
        }
    }

    private void SetCurrentPlatformCheckbox()
    {
        var toggles = transform.FindChild("Panel").FindChild("Platform").GetComponentsInChildren<Toggle>();
        foreach (var toggle in toggles)
        {
            // Toggles are matched to the platform by GameObject name. A matching toggle is
            // switched on and the others are left as they are.
            if (toggle.name == _platform)
                toggle.isOn = true;
        }
    }

    /// <summary>
    /// The toggle's GameObject name becomes the tk2d platform. Sprite collections and fonts with
    /// per-platform data drop their loaded data, every tk2dSprite is rebuilt, and the level is
    /// reloaded so the new platform's assets are used.
    /// </summary>
    public void ChangePlatform(Toggle toggle)
    {
        if (_collectingData)
        {
            return;
        }
        // Grouped toggles also fire when they are switched off; only the toggle being turned on
        // acts.
        if(!toggle.isOn)
        {
            return;
        }

        tk2dSystem.CurrentPlatform = toggle.gameObject.name;
        var reloadSpriteCollections = new List<tk2dSpriteCollectionData>();
        var spriteCollections = Resources.FindObjectsOfTypeAll(typeof(tk2dSpriteCollectionData)) as tk2dSpriteCollectionData[];
        foreach (tk2dSpriteCollectionData scd in spriteCollections)
        {
            if (scd.hasPlatformData)
            {
                scd.ResetPlatformData();
                reloadSpriteCollections.Add(scd);
            }
        }
        spriteCollections = null;

        var fontDatas = Resources.FindObjectsOfTypeAll(typeof(tk2dFontData)) as tk2dFontData[];
        foreach (tk2dFontData currentFont in fontDatas)
        {
            if (currentFont.hasPlatformData)
            {
                currentFont.ResetPlatformData();
            }
        }
        fontDatas = null;

        var allSprites = Resources.FindObjectsOfTypeAll(typeof(tk2dSprite)) as tk2dSprite[];
        foreach (tk2dSprite sprite in allSprites)
            sprite.ForceBuild();
        allSprites = null;

        SceneManager.Instanse.ReloadLevel();
    }

    public Dictionary<string, string> Locales
    {
        set
        {
            _locales = value;
            DrawLocalizations();
        }
    }

    public string CurrentLocale
    {
        set
        {
            _currentLocale = value;
            SetCurrentLocale();
        }
    }

    private void DrawLocalizations()
    {
        var content = transform.Find("Panel/Localization/ScrollView/ScrollRect/Content");
        if (content == null)
        {
            return;
        }
        ToggleGroup group = content.GetComponentInChildren<ToggleGroup>();
        // Toggles are laid out from (10, -10) going down 60 units each, so the third one sits at y
        // = -130. Each is named and labeled with its locale key and joins the content's
        // ToggleGroup.
        var startPos = new Vector3(10f, -10f, 0f);
 
        foreach (var locale in _locales)
        {
            var tGO = Instantiate(TogglePrefab) as GameObject;
            tGO.name = locale.Key;
            tGO.transform.FindChild("Label").GetComponent<Text>().text = locale.Key;
            tGO.transform.SetParent(content);
            tGO.transform.localPosition = startPos;
            startPos += new Vector3(0f, -60f, 0f);

            var toggleComponent = tGO.GetComponent<Toggle>();
            toggleComponent.group = group;
            // The listener captures this iteration's toggle and calls ChangeLocalization on any
            // change of its value.
            toggleComponent.onValueChanged.AddListener(delegate (bool arg0)
                                                              {
                                                                ChangeLocalization(toggleComponent);
                                                              });
        }
        // Marks the active locale once all toggles exist.
        CurrentLocale = Localization.Instance.GetLocaleId();
    }

    private void SetCurrentLocale()
    {
        var toggles = LocalizationGO.GetComponentsInChildren<Toggle>();
        foreach (var toggle in toggles)
        {
            // Each toggle name must be a key of _locales, whose value is compared with the current
            // locale id. Earlier toggles are switched off, and the loop stops at the first match,
            // leaving later toggles unchanged.
            if (_locales[toggle.name] != _currentLocale)
            {
                toggle.isOn = false;
            }
            else
            {
                toggle.isOn = true;
                break;
            }
        }
    }

    public void ChangeLocalization(Toggle toggle)
    {
        if (_collectingData)
        {
            return;
        }
        if (!toggle.isOn)
        {
            return;
        }
        // The toggle name is the locale key shown in the list. It is stored as the current
        // localization and loaded before the level reloads.
        Localization.Instance.CurrentLocalization = toggle.name;
        Localization.Instance.LoadLocalization(toggle.name);
        SceneManager.Instanse.ReloadLevel();
    }

    public void DeleteAllPlayerPrefs()
    {
        Debug.Log("clear player prefs");
        PlayerPrefs.DeleteAll();
    }

    void OnLevelWasLoaded(int levelIndex)
    {
        // EasyTouch state is applied again after a delay of one frame's duration, once the new
        // scene is running.
        Invoke("ToggleEasyTouch", Time.deltaTime);

        var toggles = GetComponentsInChildren<Toggle>(true);
        foreach (var toggle in toggles)
        {
            // In the scene named Loader, every toggle and button of the panel, including inactive
            // ones, is made non-interactive; in any other scene they become interactive again.
            if (Application.loadedLevelName == "Loader")
            {
                toggle.interactable = false;
            }
            else
            {
                toggle.interactable = true;
            }
        }

        var buttons = GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            if (Application.loadedLevelName == "Loader")
            {
                button.interactable = false;
            }
            else
            {
                button.interactable = true;
            }
        }
    }
};
