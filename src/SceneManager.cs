/*
 * Keeps process-wide scene-navigation history for Unity's scene loader. LoadLevel records the
 * target in a stack and in LastLevel, then loads either the "Loader" scene, where SceneManagerLoad
 * reads LastLevel, or the target directly. PreviousLevel drops the current entry and loads the one
 * below it, falling back to build index 0. CustomLoad turns on when the custom-load scene is
 * requested and off when the main scene is. The static helpers forward to the lazily created
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SceneManager
{
    private readonly Stack<string> _scenesStack;

    private static SceneManager _instance;

    private string _mainSceneName = "Main";
    private string _lastLevel = null;

    private string _flurryEventId = null;

    private bool _customLoad = false;
    private string _customLoadScene = "SceneSelection";

    private SceneManager()
    {
        _scenesStack = new Stack<string>();
    }

    private static readonly UnityEngine.Object LockObject = new UnityEngine.Object();

    public static SceneManager Instanse
    {
        get
        {
            lock (LockObject) 
            {
                if (_instance == null)
                {
                    _instance = new SceneManager();
                }
            }
            return _instance;
        }
    }

    public string MainSceneName
    {
        // Taken from BuildConfigLoader.LoadConfiguration() each time it is read.
        get { return BuildConfigLoader.LoadConfiguration().MainScene; }
    }

    public string LastLevel
    {
        get { return this._lastLevel; }
    }

    public bool CustomLoad
    {
        get { return this._customLoad; }
    }

    public string CustomLoadSceneName
    {
        get { return this._customLoadScene; }
    }

    public void LoadLevel(string levelName, bool enableLoader = true)
    {
        // Pushed before the load starts so that LastLevel already names the target when the Loader
        // scene starts.
        // Loading the scene on top again (a restart or reload) keeps a single entry for it.
        if (this._scenesStack.Count == 0 || this._scenesStack.Peek() != levelName)
            this._scenesStack.Push(levelName);
        this._lastLevel = levelName;

        // Other scene names leave the flag as it was. For example, going SceneSelection, then
        // Level1, keeps CustomLoad true until the main scene is loaded.
        if (levelName == CustomLoadSceneName)
            this._customLoad = true;
        else if (levelName == MainSceneName)
            this._customLoad = false;

        if (enableLoader)
        {
            UnityEngine.Application.LoadLevel("Loader");
        }
        else
        {
            UnityEngine.Application.LoadLevel(levelName);
        }
    }

    /// <summary>
    /// Example: with [Main, A, B] and B on top, B is popped and A is loaded, leaving [Main, A].
    /// With one entry, the stack empties and build index 0 loads. This path always skips the Loader
    /// scene and does not change LastLevel.
    /// </summary>
    public void PreviousLevel()
    {
        if (this._scenesStack.Count > 0)
            this._scenesStack.Pop();

        if (this._scenesStack.Count > 0)
        {
            string previousLevel = this._scenesStack.Pop();
            UnityEngine.Application.LoadLevel(previousLevel);
            // Pop then Push leaves the previous level on top as the current entry, so the next
            // PreviousLevel moves back one more step.
            this._scenesStack.Push(previousLevel);
        }
        else
        {
            UnityEngine.Application.LoadLevel(0);
        }
    }

    public static void Load(string sceneName, bool enableLoader = true)
    {
        SceneManager.Instanse.LoadLevel(sceneName, enableLoader);
    }

    public static void Previous()
    {
        SceneManager.Instanse.PreviousLevel();
    }

    public static void Restart()
    {
        // Reloads the active scene. Because of the Peek check in LoadLevel, the stack does not
        // gain a duplicate entry.
        SceneManager.Load(Application.loadedLevelName);
    }

    public void ReloadLevel()
    {
        // While the Loader scene is active, its name would otherwise become the load target.
        if (UnityEngine.Application.loadedLevelName == "Loader")
            return;
        this.LoadLevel(UnityEngine.Application.loadedLevelName);
    }
}
