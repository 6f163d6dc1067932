/*
 * Checks the shared runtime services, one behaviour per test: the scene messenger's dispatch
 * rules, tap-driven message senders and buttons, message-driven activators, drag and animation,
 * the scene manager's loader and history, fade loading, objects kept across scenes, localization,
 * build configuration and settings, event tracking and the ads gate. Scenes registers the scenes
 * and prefab the navigation tests share. ResetAds clears a private static flag by reflection
 * because the ad service keeps it in a static field.
 */
using System.Collections.Generic;
using System.Linq;
using AssetsCore;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class InfrastructureTests : EngineTest
{
    [Fact]
    public void SubscriptionChangesDuringASendApplyAfterTheOutermostSend()
    {
        // Subscription changes made while a send is running wait until the outermost send ends. In
        // the first send c still runs and b does not, while the nested send of inner is delivered
        // at once. The second send therefore skips c and ends with b; only three calls are
        // compared because the handler subscribes b again on every send.
        var m = SceneMessenger.Instance;
        var calls = new List<string>();
        SceneMessenger.SceneMessageHandler b = msg => calls.Add("b");
        SceneMessenger.SceneMessageHandler c = msg => calls.Add("c");
        m.Subscribe("go", c);
        m.Subscribe("inner", msg => calls.Add("inner:" + msg.Data));
        m.Subscribe("go", msg =>
        {
            calls.Add("a:" + msg.Sender);
            m.Subscribe("go", b);
            m.Unsubscribe("go", c);
            m.Send("inner", this, 1);
            // go2 has no subscribers, and sending it must not throw.
            m.Send("go2");
        });
        m.Send("go", "me");
        Assert.Equal(new[] { "c", "a:me", "inner:1" }, calls);
        calls.Clear();
        m.Send("go", "me");
        Assert.Equal(new[] { "a:me", "inner:1", "b" }, calls.Take(3));

        // Unsubscribe with an object drops every handler bound to that object, whatever message it
        // was subscribed to.
        var owner = new Owner();
        m.Subscribe("x", owner.Handle);
        m.Subscribe("y", owner.Handle);
        m.Unsubscribe(owner);
        m.Send("x"); m.Send("y");
        Assert.Equal(0, owner.Count);

        // The handler's exception reaches the caller of Send.
        m.Subscribe("boom", msg => throw new System.InvalidOperationException());
        Assert.Throws<System.InvalidOperationException>(() => m.Send("boom"));
        m.Subscribe("x", owner.Handle); // a throwing handler leaves later changes direct
        m.Send("x");
        Assert.Equal(1, owner.Count);
    }
    /// <summary>
    /// Its bound Handle method gives Unsubscribe(owner) a target to match.
    /// </summary>
    class Owner { public int Count; public void Handle(SceneMessage m) => Count++; }

    [Fact]
    public void ATapOnTheObjectSendsItsMessageOrPressesItsButton()
    {
        GameObject sender = null, empty = null, buttonObject = null;
        Engine.Build(() =>
        {
            MainCamera();
            sender = Obj("Sender", new Vector3(-2, 0, 0), typeof(BoxCollider));
            sender.AddComponent<SendMessageOnClick>().Set("_message", "clicked");
            // Empty has no message set. clicked stays 1 only if the tap on it reaches neither the
            // clicked handler nor the one on the empty name.
            empty = Obj("Empty", new Vector3(0, 2, 0), typeof(BoxCollider), typeof(SendMessageOnClick));
            buttonObject = Obj("Button", new Vector3(2, 0, 0), typeof(BoxCollider), typeof(AssetsCore.Button));
        });
        int clicked = 0, pressed = 0;
        SceneMessenger.Instance.Subscribe("clicked", msg => clicked++);
        SceneMessenger.Instance.Subscribe("", msg => clicked += 100);
        ((UnityEvent)buttonObject.GetComponent<AssetsCore.Button>().Get("_pressed")).AddListener(() => pressed++);

        Tap(sender.transform.position);
        // Empty space has no collider, so this tap changes nothing.
        Tap(new Vector3(0, -3, 0));
        Tap(empty.transform.position);
        Assert.Equal(1, clicked);
        Tap(buttonObject.transform.position);
        Assert.Equal(1, pressed);
        // A disabled Button ignores taps, so the count stays at 1.
        buttonObject.GetComponent<AssetsCore.Button>().enabled = false;
        Tap(buttonObject.transform.position);
        Assert.Equal(1, pressed);
    }

    [Fact]
    public void MessagesToggleObjectsAndAnimatorsAndPlayAnimations()
    {
        GameObject actor = null;
        SendMessageActivator activator = null;
        SendMessageAnimatorActivator animatorActivator = null;
        Animator animator = null;
        Animation animation = null;
        Engine.Build(() =>
        {
            actor = Obj("Actor");
            actor.SetActive(false);
            activator = Obj("Activator").AddComponent<SendMessageActivator>().Set("_message", "show").Set("_actor", actor);
            animator = Obj("Animated", default, typeof(Animator)).GetComponent<Animator>();
            animatorActivator = Obj("AnimatorActivator").AddComponent<SendMessageAnimatorActivator>()
                .Set("_message", "still").Set("_actors", new[] { animator }).Set("_value", false);
            var starter = Obj("Starter", default, typeof(Animation));
            animation = starter.GetComponent<Animation>();
            animation.AddClip(new AnimationClip { length = 1 }, "Wave");
            starter.AddComponent<AnimationStarter>().Set("_startAnimationMessage", "wave");
        });
        // One step lets the components subscribe first. The object activator still acts while
        // disabled; the animator activator acts only when enabled, setting each animator's enabled
        // to _value.
        Engine.Step();
        activator.enabled = false;
        SceneMessenger.Instance.Send("show");
        Assert.True(actor.activeSelf);

        animatorActivator.enabled = false;
        SceneMessenger.Instance.Send("still");
        Assert.True(animator.enabled);
        animatorActivator.enabled = true;
        SceneMessenger.Instance.Send("still");
        Assert.False(animator.enabled);

        SceneMessenger.Instance.Send("wave");
        Assert.True(animation.IsPlaying("Wave"));
        // The clip lasts 1 s, so 0.4 s plus 0.7 s passes its end only because the second wave did
        // not restart it.
        Engine.Run(0.4f);
        SceneMessenger.Instance.Send("wave"); // already playing: not rewound
        Engine.Run(0.7f);
        Assert.False(animation.isPlaying);
    }

    [Fact]
    public void MessagesChangeDrag()
    {
        // Power 2 from a start drag of 1: AddDrag gives 1 + 2 = 3, and each RemoteDrag takes 2
        // away, so two give 3 - 4 = -1 with no floor at zero. DefaultDrag then sets the 0.5 given
        // as _defaultDrag.
        Rigidbody body = null;
        Engine.Build(() =>
        {
            var go = Obj("Body", default, typeof(Rigidbody));
            body = go.rigidbody;
            body.drag = 1;
            go.AddComponent<DragController>().Set("_defaultDrag", 0.5f).Power = 2;
        });
        SceneMessenger.Instance.Send("AddDrag");
        Assert.Equal(3, body.drag);
        SceneMessenger.Instance.Send("RemoteDrag");
        SceneMessenger.Instance.Send("RemoteDrag");
        Assert.Equal(-1, body.drag);
        SceneMessenger.Instance.Send("DefaultDrag");
        Assert.Equal(0.5f, body.drag);
    }

    /// <summary>
    /// Static so the Loader scene's factory can hand the new loader to the test that sets
    /// ReadyToStart.
    /// </summary>
    static SceneManagerLoad _loader;
    /// <summary>
    /// Registers Start, a Loader scene holding the SceneManagerLoad under test, three gameplay
    /// scenes each with its own SceneManagerControl, and the FadeOut prefab a fade load
    /// instantiates.
    /// </summary>
    static void Scenes(bool waitForReady = false, bool unload = false)
    {
        Engine.RegisterScene("Start", () => { });
        Engine.RegisterScene("Loader", () => _loader = Obj("Loader").AddComponent<SceneManagerLoad>()
            .Set("_waitForReadyToStart", waitForReady).Set("_unloadResources", unload));
        foreach (var name in new[] { "MainMenu", "Fire", "Crane" })
            Engine.RegisterScene(name, () => Obj("Control", default, typeof(SceneManagerControl)));
        Engine.RegisterPrefab("FadeOut", () => new GameObject("FadeOut"));
    }
    /// <summary>
    /// Looked up again on every use, since each loaded scene brings a new control.
    /// </summary>
    static SceneManagerControl Control => Object.FindObjectOfType<SceneManagerControl>();

    [Fact]
    public void SceneNavigationGoesThroughTheLoader()
    {
        Scenes();
        Engine.LoadScene("MainMenu");
        // A normal load shows the Loader scene for at least one step and reaches the target within
        // 0.1 s; the target is then recorded as the last level.
        Control.Load("Fire");
        Engine.Step();
        Assert.Equal("Loader", Application.loadedLevelName);
        Engine.Run(0.1f);
        Assert.Equal("Fire", Application.loadedLevelName);
        Assert.Equal("Fire", SceneManager.Instanse.LastLevel);

        Control.FadeLoad = true;
        // The name Main takes the flow to MainMenu, and the fade load spawns a FadeOut clone.
        Control.Load("Main");
        Engine.Run(0.1f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.NotNull(GameObject.Find("FadeOut(Clone)"));

        // LoadWithoutLoader and Previous switch scenes within one step, without passing through
        // the Loader scene.
        Control.LoadWithoutLoader("Crane");
        Engine.Step();
        Assert.Equal("Crane", Application.loadedLevelName);
        Control.Previous();
        Engine.Step();
        Assert.Equal("MainMenu", Application.loadedLevelName);
        // Restart and ReloadLevel both go through the Loader scene.
        Control.Restart();
        Engine.Run(0.1f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        SceneManager.Instanse.ReloadLevel();
        Engine.Step();
        Assert.Equal("Loader", Application.loadedLevelName);
        SceneManager.Instanse.ReloadLevel(); // does nothing on the loader
        Engine.Run(0.1f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        SceneManager.Previous(); // the restart and the reload left one entry for MainMenu
        Engine.Step();
        Assert.Equal("Fire", Application.loadedLevelName);
        for (int i = 0; i < 5; i++) { SceneManager.Previous(); Engine.Step(); }
        Assert.Equal("Start", Application.loadedLevelName);
    }

    [Fact]
    public void TheLoaderWaitsForReadyToStartAndUnloadsResourcesFirst()
    {
        // With _waitForReadyToStart the loader stays in its own scene (here for 1.5 s) until
        // ReadyToStart is set. With _unloadResources also on, the switch still completes within
        // 0.1 s after that.
        Scenes(waitForReady: true, unload: true);
        Engine.LoadScene("Start");
        SceneManager.Load("Fire");
        Engine.Run(1.5f);
        Assert.Equal("Loader", Application.loadedLevelName);
        _loader.ReadyToStart = true;
        Engine.Run(0.1f);
        Assert.Equal("Fire", Application.loadedLevelName);
    }

    [Fact]
    public void FadeAndLoadLevelPassesThroughThePreloader()
    {
        var loaded = new List<string>();
        foreach (var name in new[] { "preloader", "Fire", "mainMenu", "Crane" })
        {
            var n = name;
            Engine.RegisterScene(n, () => loaded.Add(n));
        }
        // Each fade load passes through the preloader scene before its target; the fade lasts 0.3
        // s here.
        LevelLoadFade.FadeAndLoadLevel("Fire", Color.black, 0.3f);
        LevelLoadFade.FadeAndLoadLevel("Crane", Color.black, 0.3f); // dropped during the fade
        var fade = GameObject.Find("Fade").guiTexture;
        // Halfway through the 0.3 s fade, the overlay's alpha lies between 0.3 and 0.7; after the
        // load the Fade object is gone.
        Engine.Run(0.15f);
        Assert.InRange(fade.color.a, 0.3f, 0.7f);
        Engine.Run(1f);
        Assert.Equal(new[] { "preloader", "Fire" }, loaded);
        Assert.Null(GameObject.Find("Fade"));

        // A name with no registered scene ends in mainMenu. ForceNextLevel then overrides the
        // requested Fire, so Crane is loaded instead.
        LevelLoadFade.FadeAndLoadLevel("Nowhere", Color.black, 0.1f);
        Engine.Run(0.5f);
        LevelLoadFade.ForceNextLevel = "Crane";
        LevelLoadFade.FadeAndLoadLevel("Fire", Color.black, 0.1f);
        Engine.Run(0.5f);
        Assert.Equal(new[] { "preloader", "Fire", "preloader", "mainMenu", "preloader", "Crane" }, loaded);
    }

    [Fact]
    public void ObjectsKeptAcrossScenes()
    {
        Engine.RegisterScene("A", () =>
        {
            Obj("Keeper", default, typeof(DontDestroy));
            Obj("Music").AddComponent<DontDestroyOnScenes>().Set("_scenes", new List<string> { "A", "B" });
        });
        Engine.RegisterScene("B", () => Obj("Keeper", default, typeof(DontDestroy)));
        Engine.RegisterScene("C", () => { });
        Engine.LoadScene("A");
        Engine.Step();
        Application.LoadLevel("B");
        Engine.Step(2);
        Assert.Single(GameObject.FindObjectsOfType<DontDestroy>());
        Assert.NotNull(GameObject.Find("Music"));
        Application.LoadLevel("C");
        Engine.Step(2);
        Assert.Null(GameObject.Find("Music"));
        Assert.NotNull(GameObject.Find("Keeper"));
    }

    [Fact]
    public void TextsInThePlayersLanguage()
    {
        Engine.SetLanguage(SystemLanguage.German);
        // Localization's constructor is not public, so CreateInstance with nonPublic set builds a
        // fresh instance that reads the language set just before. Finnish has no table and falls
        // back to English with locale en.
        var german = (Localization)System.Activator.CreateInstance(typeof(Localization), true);
        Assert.Equal("German", german.CurrentLocalization);
        Assert.Equal("Feuerwehrauto", german.Strings["title"]);
        Assert.Equal("de", german.GetLocaleId());
        Engine.SetLanguage(SystemLanguage.Finnish);
        var finnish = (Localization)System.Activator.CreateInstance(typeof(Localization), true);
        Assert.Equal("English", finnish.CurrentLocalization);
        Assert.Equal("en", finnish.GetLocaleId());

        // The static Get uses the shared instance, English here, and returns the key itself when
        // no string exists.
        Assert.Equal("Fire Truck", Localization.Get("title"));
        Assert.Equal("no such key", Localization.Get("no such key"));
        UnityEngine.UI.Text ui = null;
        TextMesh mesh = null;
        Engine.Build(() =>
        {
            var a = Obj("UiLabel", default, typeof(UnityEngine.UI.Text), typeof(LocalizeText));
            a.GetComponent<LocalizeText>().Key = "title";
            ui = a.GetComponent<UnityEngine.UI.Text>();
            var b = Obj("MeshLabel", default, typeof(TextMesh), typeof(LocalizeText));
            b.GetComponent<LocalizeText>().Key = "greeting";
            mesh = b.GetComponent<TextMesh>();
        });
        Engine.Step();
        Assert.Equal("Fire Truck", ui.text);
        Assert.Equal("greeting", mesh.text);
        // Set updates labels already showing the key at once.
        Localization.Set("greeting", "Hello");
        Assert.Equal("Hello", mesh.text);
        // Loading English again drops the override made by Set.
        Localization.Set("title", "Truck");
        Localization.Instance.LoadLocalization("English");
        Assert.Equal("Fire Truck", ui.text);
    }

    [Fact]
    public void TheBuildConfigurationLoadsOnceAndCopiesGlobalObjectsOnce()
    {
        GameObject kept = null;
        var inspector = ScriptableObject.CreateInstance<BuildConfigCollection>();
        Engine.RegisterScene("A", () =>
        {
            kept = new GameObject("Global");
            kept.SetActive(false);
            BuildConfigLoader.LoadCollection().DontDestroyObjects.Add(kept); // the shipped asset wins; no inspector field
            Obj("Loader").AddComponent<BuildConfigLoader>();
        });
        Engine.LoadScene("A");
        Engine.Step();
        var root = GameObject.Find("[GlobalObjects]");
        Assert.True(root.transform.GetChild(0).gameObject.activeSelf);
        // A second loader removes its own component and logs an error instead of loading again.
        Engine.Build(() => Obj("Second").AddComponent<BuildConfigLoader>().ConfigCollection = inspector);
        Assert.Null(GameObject.Find("Second").GetComponent<BuildConfigLoader>());
        Assert.True(Logged("Error", "alredy exist"));
        // Reloading scene A builds a new loader, yet only one root exists afterwards.
        Application.LoadLevel("A");
        Engine.Step(3);
        Assert.Single(GameObject.FindGameObjectsWithTag("Untagged"), g => g.name == "[GlobalObjects]");

        // The configuration comes from the shipped asset: main scene, store, and an in-app
        // unlocked purchase. An unknown purchase gives null, and a valid configuration neither
        // requests quit nor marks a development build.
        var config = BuildConfigLoader.LoadConfiguration();
        Assert.Equal("MainMenu", config.MainScene);
        Assert.Equal(StoreType.Google, config.Store);
        Assert.Equal(BuildConfigCollection.PurchaseType.InApp, new BuildConfigCollection.PurchaseInfo(config.GetPurchase("unlocked")).Type);
        Assert.Null(config.GetPurchase("gold"));
        Assert.False(config.FreePurchases);
        Assert.False(Engine.QuitRequested);
        Assert.False(BuildSystem.BuildConfigUtil.DevelopmentBuild);
        Assert.Equal(new System.DateTime(2026, 12, 14, 9, 0, 0), BuildConfigLoader.LoadUserSettings().BuildDateTime);
        BuildConfigLoader.LoadUserSettings().BuildDateTime = new System.DateTime(2026, 12, 14, 14, 0, 0);
        Assert.Equal(13, BuildConfigLoader.LoadUserSettings().BuildDateTime.Hour);
    }

    [Fact]
    public void SettingsRules()
    {
        // Get returns the given default for a missing key. Put and the indexer both write, and
        // BuildConfigUtil.Get reads the same configuration.
        var config = BuildConfigLoader.LoadConfiguration();
        Assert.Equal("x", config.Get("missing", "x"));
        config.Put("speed", "1");
        config["speed"] = "2";
        Assert.Equal("2", BuildSystem.BuildConfigUtil.Get("speed"));
        Assert.True(config.Contains("speed"));
        // After Delete the indexer returns an empty string rather than null.
        config.Delete("speed");
        Assert.Equal("", config["speed"]);
        var collection = BuildConfigLoader.LoadCollection();
        collection["theme"] = "night";
        // Collection values are read through BuildConfigUtil.Global, which also accepts a default
        // for a missing key.
        Assert.Equal("night", BuildSystem.BuildConfigUtil.Global("theme"));
        Assert.Equal("d", BuildSystem.BuildConfigUtil.Global("none", "d"));

        // An index of -1 selects nothing: GetCurrentConfiguration returns null and logs an error.
        collection.CurrentConfigIndex = -1;
        Assert.Null(collection.GetCurrentConfiguration());
        Assert.True(Logged("Error", "Configuration is not selected"));

        // A configuration for another platform is still returned, but loading it logs an error and
        // asks the application to quit.
        config.Set("_platform", CustomBuildTarget.iPhone);
        Assert.NotNull(BuildConfigLoader.LoadConfiguration());
        Assert.True(Logged("Error", "wrong platform"));
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EventsReachAppMetrica()
    {
        var events = AppMetrica.Instance.Events;
        EventTracker.Log("Opened");
        // An array is read as key and value pairs: car maps to red, and the unpaired last item is
        // dropped, leaving one key.
        EventTracker.Log("Chosen", new[] { "car", "red", "odd" });
        Assert.Equal("Opened", events[0].Key);
        Assert.Equal("red", events[1].Value["car"]);
        Assert.Single(events[1].Value.Keys.Cast<object>());

        // Ending a timed event that was never started records nothing.
        EventTracker.EndTimed("Never started");
        Assert.Equal(2, events.Count);
        EventTracker.LogTimed("Window");
        System.Threading.Thread.Sleep(30);
        // The ended event is recorded under its name with the elapsed milliseconds as timeout; the
        // 30 ms sleep keeps it within 25..5000. Ending it again records nothing.
        EventTracker.EndTimed("Window");
        Assert.Equal("Window", events[2].Key);
        Assert.InRange((int)events[2].Value["timeout"], 25, 5000);
        EventTracker.EndTimed("Window");
        Assert.Equal(3, events.Count);
    }

    /// <summary>
    /// Tests share the static flag, so each ads test starts with it off.
    /// </summary>
    static void ResetAds()
    {
        typeof(AdsService).GetField("ShowAds", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
    }
    static bool ShowAds => (bool)typeof(AdsService).GetField("ShowAds", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

    [Fact]
    public void AdsFollowTheMarketplaceDaysAndLocales()
    {
        ResetAds();
        AdsService ads = null;
        Engine.Build(() =>
        {
            ads = Obj("Ads").AddComponent<AdsService>();
            ads.AdsId = "1234";
            ads.Locales = new List<string> { "English" };
            ads.DayPeriod = 10;
        });
        // Building the service passes AdsId on as the app id. Days reads 3 and LocaleList is empty
        // even though DayPeriod and Locales were set on the component.
        Assert.Equal("1234", UnityEngine.Advertisements.Advertisement.AppId);
        Assert.Equal(3, AdsService.Days);
        Assert.Empty(AdsService.LocaleList); // ads="false" in the marketplace

        // Show plays nothing while ShowAds is off.
        AdsService.Check();
        Assert.False(ShowAds);
        AdsService.Show();
        Assert.Equal(0, UnityEngine.Advertisements.Advertisement.Shown);
        // Lowering the stored ads_days by 3 in total still keeps ads off. One more, 4 against Days
        // = 3, turns them on, and Show then plays one ad.
        PlayerPrefs.SetInt("ads_days", PlayerPrefs.GetInt("ads_days") - 3);
        AdsService.Check();
        Assert.False(ShowAds);
        PlayerPrefs.SetInt("ads_days", PlayerPrefs.GetInt("ads_days") - 1);
        AdsService.Check();
        Assert.True(ShowAds);
        AdsService.Show();
        Assert.Equal(1, UnityEngine.Advertisements.Advertisement.Shown);

        // With PlayerPrefs cleared and English in LocaleList, Check turns ads on without any days
        // passing.
        ResetAds();
        PlayerPrefs.DeleteAll();
        AdsService.LocaleList.Add("English");
        AdsService.Check();
        Assert.True(ShowAds);
    }

    [Fact]
    public void ThePlayButtonIsSwitchedOffWithoutAds()
    {
        ResetAds();
        AdsService.LocaleList = new List<string>();
        AdsService.Days = 3;
        GameObject button = null;
        Engine.Build(() =>
        {
            button = Obj("Play", default, typeof(SpriteRenderer), typeof(BoxCollider), typeof(Animator),
                typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(AdsPlayButtonFix));
            button.GetComponent<SpriteRenderer>().color = Color.red;
            button.GetComponent<UnityEngine.UI.Image>().color = Color.red;
        });
        Assert.Equal(Color.white, button.GetComponent<SpriteRenderer>().color);
        Assert.Equal(Color.white, button.GetComponent<UnityEngine.UI.Image>().color);
        Assert.False(button.collider.enabled);
        Assert.False(button.GetComponent<Animator>().enabled);
        Assert.False(button.GetComponent<UnityEngine.UI.Button>().enabled);
    }
}
