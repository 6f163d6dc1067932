/*
 * Exercises the UI components: the cross-promotion banner behind its parental gate, the banner
 * viewer's per-scene choice of banner or rating view, the catalogue layout, the developer panel,
 * the full-version button, JSON property writing and several animation-driven helpers. Gate,
 * ViewerScene, Viewer and DevPanel build the object trees those components look up by name or
 * receive through fields. Sum and Answer read the gate's printed question so a test can pick a
 * right or wrong answer. ResetBannerViewer clears the viewer's private statics through reflection
 * because they outlive a test.
 */
using System.Collections.Generic;
using System.Linq;
using AssetsCore;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class UiTests : EngineTest
{
    /// <summary>The parental gate: a window with a question and three answers.</summary>
    static GameObject[] Gate()
    {
        // The answers sit at x = -3, 0 and 3 on y = -3, each with a Label TextMesh that
        // MathUnlocker fills. The window starts hidden until the gate opens it.
        var window = Obj("Gate");
        var question = Obj("Question", default, typeof(TextMesh));
        question.transform.parent = window.transform;
        var answers = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            answers[i] = Obj("Answer" + i, new Vector3(-3 + 3 * i, -3, 0), typeof(BoxCollider));
            answers[i].transform.parent = window.transform;
            var label = Obj("Label", default, typeof(TextMesh));
            label.transform.SetParent(answers[i].transform, false);
        }
        window.SetActive(false);
        Obj("Unlocker").AddComponent<MathUnlocker>().Set("_window", window).Set("_question", question.GetComponent<TextMesh>()).Set("_answers", answers);
        return answers;
    }
    /// <summary>
    /// Splits the question on spaces and adds the first and third tokens as integers.
    /// </summary>
    static int Sum() { var q = GameObject.Find("Gate/Question").GetComponent<TextMesh>().text.Split(' '); return int.Parse(q[0]) + int.Parse(q[2]); }
    /// <summary>
    /// Takes the first answer whose label equals the sum when right is true, or differs from it
    /// when right is false.
    /// </summary>
    static GameObject Answer(GameObject[] answers, bool right) =>
        answers.First(a => (a.GetComponentInChildren<TextMesh>().text == Sum().ToString()) == right);

    [Fact]
    public void TheCrossPromotionBannerOpensItsLinkBehindTheParentalGate()
    {
        // Posts are counted first so that Skip(posts).Single() finds the one request the banner
        // makes.
        var server = Server;
        int posts = server.Posts.Count;
        GameObject[] answers = null;
        Advertisement banner = null;
        Engine.Build(() => { MainCamera(); answers = Gate(); banner = Obj("Banner").AddComponent<Advertisement>(); });
        // The banner loads asynchronously; its private completion flag is the signal to wait on.
        StepUntil(() => (bool)banner.Get("_isCompleteLoading"));
        var post = server.Posts.Skip(posts).Single();
        Assert.Equal("/adv2/firetruck-android", post.Key);
        Assert.Contains("store=Google", post.Value);
        Assert.Contains("language=English", post.Value);
        Assert.Contains("system=", post.Value);
        Assert.Contains("device=", post.Value);
        Assert.Equal("/banner.png", banner.Get("_imagePath"));
        Assert.True(Logged("Log", "Banner Viewed: crane-banner"));
        Engine.Step();
        // A 300x100 image at a third of a 768 px screen: 256 high would be 768 wide, so it stays at 300x100, top right.
        Assert.Equal(new Rect(1024 - 300, 0, 300, 100), GUI.Buttons.Single());

        // Pointer positions are measured from the bottom, so y = 768 - 50 is 50 px from the top,
        // inside the 100 px high banner, and x = 1000 falls within 724..1024. A press that starts
        // at the centre and ends there opens nothing; a full press and release on the banner opens
        // the gate.
        Engine.Pointer(new Vector2(512, 384), true); Engine.Step();
        Engine.Pointer(new Vector2(1000, 768 - 50), true); Engine.Step();
        Engine.Pointer(new Vector2(1000, 768 - 50), false); Engine.Step();
        Assert.False(answers[0].transform.parent.gameObject.activeSelf); // the press began off the banner
        Engine.Pointer(new Vector2(1000, 768 - 50), true); Engine.Step();
        Engine.Pointer(new Vector2(1000, 768 - 50), false); Engine.Step();
        Assert.True(GameObject.Find("Gate").activeSelf);
        // A wrong answer opens no link. The right one closes the gate, opens the banner's store
        // page and logs an event with the banner's name.
        Tap(Answer(answers, false).transform.position);
        Assert.Empty(Engine.OpenedUrls);
        Tap(Answer(answers, true).transform.position);
        Assert.False(answers[0].transform.parent.gameObject.activeSelf);
        Assert.Equal(new[] { "market://details?id=com.studio.crane" }, Engine.OpenedUrls);
        Assert.Contains(AppMetrica.Instance.Events, e => e.Key == "Open Adv URL: crane-banner");
    }

    [Fact]
    public void AServerErrorDrawsNothing()
    {
        var server = Server;
        Advertisement banner = null;
        Engine.Build(() => { MainCamera(); banner = Obj("Banner").AddComponent<Advertisement>(); });
        BuildConfigLoader.LoadConfiguration().BannerID = "unknown"; // the server has no banner under this id
        // Waits for the description request to finish, then 20 more frames in which an image
        // request could have started.
        StepUntil(() => banner.Get("_wwwAdv") is WWW www && www.isDone);
        Engine.Step(20);
        Assert.Null(banner.Get("_wwwImage"));
        Assert.Empty(GUI.Buttons);
    }

    /// <summary>
    /// The counter, the list of scenes already shown and the current scene name are static. Without
    /// clearing them, visits from earlier tests would change which view appears.
    /// </summary>
    static void ResetBannerViewer()
    {
        var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        typeof(BannerViewer).GetField("_bannerCounter", flags).SetValue(null, 0);
        typeof(BannerViewer).GetField("_showInScene", flags).SetValue(null, new List<string>());
        typeof(BannerViewer).GetField("sceneName", flags).SetValue(null, null);
    }

    /// <summary>
    /// Prefabs from ViewerScene, passed to every viewer; _closed counts Close invocations across
    /// all viewers built in a test.
    /// </summary>
    GameObject _bannerPrefab, _ratingPrefab;
    int _closed;

    /// <summary>
    /// Builds a new viewer and hooks its Close event. A viewer with nothing to show invokes Close
    /// during the build, so the count rises at once.
    /// </summary>
    BannerViewer Viewer()
    {
        BannerViewer viewer = null;
        Engine.Build(() =>
        {
            viewer = Obj("Viewer").AddComponent<BannerViewer>().Set("_bannerView", _bannerPrefab).Set("_ratingView", _ratingPrefab);
            ((UnityEvent)viewer.Get("Close")).AddListener(() => _closed++);
        });
        return viewer;
    }

    /// <summary>
    /// Loads the marketplace data, enters MainMenu and builds two prefabs. The banner view's Close
    /// child at (3, 3) and Picture child serve as its close and banner targets; the rating view's
    /// Rate child at (-3, 3) opens the store page.
    /// </summary>
    void ViewerScene()
    {
        ResetBannerViewer();
        Marketplace.CheckLoad(() => { });
        Engine.RegisterScene("MainMenu", () => MainCamera());
        Engine.LoadScene("MainMenu");
        _bannerPrefab = Engine.Asset(() =>
        {
            var view = Obj("BannerView", default, typeof(BannerView));
            var close = Obj("Close", new Vector3(3, 3, 0), typeof(BoxCollider));
            close.transform.parent = view.transform;
            var picture = Obj("Picture", default, typeof(BoxCollider));
            picture.transform.parent = view.transform;
            view.GetComponent<BannerView>().Set("_closeObject", close).Set("_bannerObject", picture);
            return view;
        });
        _ratingPrefab = Engine.Asset(() =>
        {
            var view = Obj("RateView", default, typeof(RateUs));
            var rate = Obj("Rate", new Vector3(-3, 3, 0), typeof(BoxCollider));
            rate.transform.parent = view.transform;
            view.GetComponent<RateUs>().Set("_rateObject", rate);
            return view;
        });
    }

    [Fact]
    public void FirstVisitShowsTheScenesBannerThenTheCountdownRuns()
    {
        ViewerScene();
        Viewer();
        Assert.Equal(1, _closed); // no UpdateScene: nothing to decide
        // After UpdateScene, the first visit to a scene shows the banner view, so Close is not
        // invoked and the count stays 1.
        BannerViewer.UpdateScene();
        var viewer = Viewer();
        Assert.Equal(1, _closed);
        var view = viewer.GetComponentInChildren<BannerView>();
        Assert.Same(Marketplace.Texture(Marketplace.Banners[0]), GameObject.Find("Viewer/BannerView(Clone)/Picture").renderer.material.mainTexture);
        Engine.Step();
        // Tapping the picture opens the store page of marketplace banner 0. Tapping the close
        // target at (3, 3) hides the view and invokes Close.
        Tap(GameObject.Find("Viewer/BannerView(Clone)/Picture").transform.position);
        Assert.Equal(new[] { "market://details?id=com.studio.firetruck" }, Engine.OpenedUrls);
        Tap(new Vector3(3, 3, 0));
        Assert.False(view.gameObject.activeSelf);
        Assert.Equal(2, _closed);

        // Visits 2 and 3 show nothing and close at once, raising the count to 3 and then 4; visit
        // 4 shows a view again and leaves it at 4.
        for (int visit = 2; visit <= 3; visit++)
        {
            BannerViewer.UpdateScene();
            Viewer();
            Assert.Equal(visit + 1, _closed);
        }
        BannerViewer.UpdateScene();
        var fourth = Viewer();
        Assert.Equal(4, _closed);
        Assert.True(fourth.GetComponentInChildren<AbstractView>() != null);

        Engine.RegisterScene("Fire", () => MainCamera()); // another first visit: a second view from the same prefab
        Engine.LoadScene("Fire");
        BannerViewer.UpdateScene();
        Viewer();
        Engine.Step();
        Tap(new Vector3(3, 3, 0));
        Assert.Equal(5, _closed); // only this view's viewer closes
    }

    [Fact]
    public void TheRatingViewOpensTheStorePageAndABuyerSeesNoBanner()
    {
        ViewerScene();
        // With purchased stored as 1, no banner is built and the first visit closes at once.
        // Visits 2 and 3 also close, giving 3, and the fourth holds a RateUs view without closing.
        PlayerPrefs.SetInt("purchased", 1);
        BannerViewer.UpdateScene();
        var viewer = Viewer();
        Assert.Equal(1, _closed);
        Assert.Null(viewer.GetComponentInChildren<BannerView>());
        for (int visit = 2; visit <= 4; visit++) { BannerViewer.UpdateScene(); viewer = Viewer(); }
        var rating = viewer.GetComponentInChildren<RateUs>();
        Assert.NotNull(rating);
        Assert.Equal(3, _closed);
        Engine.Step();
        // Tapping the Rate target at (-3, 3) marks the app as rated and opens its store page.
        Tap(new Vector3(-3, 3, 0));
        Assert.True(RateUs.IsRated);
        Assert.Equal(new[] { "market://details?id=com.studio.firetruck" }, Engine.OpenedUrls);

        // Changing the unlocked purchase's type on the shared configuration makes the next viewer
        // treat the buyer as a subscriber.
        BuildConfigLoader.LoadConfiguration().GetPurchase("unlocked").Type = BuildConfigCollection.PurchaseType.Subscribe;
        BannerViewer.UpdateScene();
        Viewer();
        Assert.Equal(4, _closed); // a subscriber's viewer closes at once
    }

    [Fact]
    public void TheCatalogueLaysOutItsCategoriesAndBanners()
    {
        Marketplace.CheckLoad(() => { });
        GameObject root = null;
        tk2dUIScrollableArea area = null;
        var bannerPrefab = Engine.Asset(() =>
        {
            var banner = Obj("Banner", default, typeof(BoxCollider), typeof(BannerControl));
            var title = Obj("Title", default, typeof(TextMesh), typeof(MeshRenderer));
            title.transform.parent = banner.transform;
            return banner;
        });
        var categoryPrefab = Engine.Asset(() => Obj("Category", default, typeof(TextMesh), typeof(MeshRenderer)));
        Engine.Build(() =>
        {
            MainCamera().gameObject.AddComponent<tk2dCamera>();
            root = Obj("Root", new Vector3(-6, 4, 0));
            area = Obj("Area").AddComponent<tk2dUIScrollableArea>();
            Obj("Market").AddComponent<MarketCategories>().Set("_bannerPrefab", bannerPrefab).Set("_categoryPrefab", categoryPrefab)
                .Set("_root", root).Set("_scrollArea", area).Set("_txSize", 1f);
        });
        Engine.Run(0.3f);
        var names = root.GetComponentsInChildren<BannerControl>().Select(b => b.name).ToArray();
        Assert.Equal(new[] { "Banner_general_firetruck", "Banner_general_crane", "Banner_other_castle" }, names);
        Assert.Equal(new[] { "Our games", "More games" }, root.GetComponentsInChildren<TextMesh>().Where(t => t.name == "Category(Clone)").Select(t => t.text));
        var castle = GameObject.Find("Root/Banner_other_castle");
        Assert.Equal("Castle ...", castle.GetComponentInChildren<TextMesh>().text);
        Assert.Equal("Crane", GameObject.Find("Root/Banner_general_crane").GetComponentInChildren<TextMesh>().text);
        Assert.True(castle.transform.localPosition.y < GameObject.Find("Root/Banner_general_crane").transform.localPosition.y);
        Assert.True(area.ContentLength > 2);
        Engine.Step();
        // A tap on a banner opens its app's store page.
        Tap(castle.transform.position);
        Assert.Equal(new[] { "market://details?id=com.studio.castle" }, Engine.OpenedUrls);
    }

    [Fact]
    public void TheDeveloperPanelIsRemovedOutsideDevelopmentBuilds()
    {
        Engine.Build(() => DevPanel());
        Engine.Step(2);
        Assert.Null(GameObject.Find("DevTools"));
    }

    /// <summary>
    /// The Panel object, kept to check whether the window is shown.
    /// </summary>
    GameObject _window;
    /// <summary>
    /// Unlike the other Child helper, this one needs a non-null parent and returns the Transform.
    /// </summary>
    static Transform Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = Obj(name, default, components);
        go.transform.parent = parent.transform;
        return go.transform;
    }
    /// <summary>
    /// Builds the tree DevToolsController expects: BuildTime/Value, Platform toggles, a Content
    /// toggle group under Localization for the language toggles, an Activate button with a Label
    /// outside the panel, and a Clear button. Only the iPadHD toggle is wired to ChangePlatform,
    /// and the panel starts hidden.
    /// </summary>
    void DevPanel()
    {
        var panelRoot = Obj("DevTools");
        var panel = Child(panelRoot, "Panel").gameObject;
        _window = panel;
        var build = Child(panel, "BuildTime").gameObject;
        Child(build, "Value", typeof(UnityEngine.UI.Text));
        var platform = Child(panel, "Platform").gameObject;
        Child(platform, "iPad", typeof(UnityEngine.UI.Toggle));
        var hd = Child(platform, "iPadHD", typeof(UnityEngine.UI.Toggle)).GetComponent<UnityEngine.UI.Toggle>();
        var content = Child(Child(Child(Child(panel, "Localization").gameObject, "ScrollView").gameObject, "ScrollRect").gameObject, "Content", typeof(UnityEngine.UI.ToggleGroup));
        var activate = Obj("Activate", default, typeof(UnityEngine.UI.Button));
        activate.transform.parent = panelRoot.transform;
        Child(activate, "Label", typeof(UnityEngine.UI.Text));
        Child(panel, "Clear", typeof(UnityEngine.UI.Button));
        var toggle = Engine.Asset(() =>
        {
            var t = Obj("Toggle", default, typeof(UnityEngine.UI.Toggle));
            Child(t, "Label", typeof(UnityEngine.UI.Text));
            return t;
        });
        var dev = panelRoot.AddComponent<DevToolsController>();
        dev.TogglePrefab = toggle;
        dev.LocalizationGO = content.gameObject;
        dev.ActivateButton = activate;
        dev.DevToolsWindow = panel;
        hd.onValueChanged.AddListener(on => dev.ChangePlatform(hd));
        panel.SetActive(false);
    }

    [Fact]
    public void TheDeveloperPanelSwitchesPlatformAndLanguageAndReloads()
    {
        // The development flag on the user settings keeps the panel. The Loader scene is empty
        // because only the switch to it is checked.
        BuildConfigLoader.LoadUserSettings().DevelopmentBuild = true;
        tk2dSpriteCollectionData collection = null;
        tk2dSprite sprite = null;
        Engine.RegisterScene("Loader", () => { });
        Engine.RegisterScene("MainMenu", () =>
        {
            MainCamera();
            collection = Obj("Collection").AddComponent<tk2dSpriteCollectionData>();
            collection.hasPlatformData = true;
            sprite = Obj("Sprite").AddComponent<tk2dSprite>();
            // The guard keeps a single panel when MainMenu loads again while the earlier panel
            // still exists.
            if (GameObject.Find("DevTools") == null) DevPanel();
        });
        Engine.LoadScene("MainMenu");
        Engine.Step(2);
        var dev = GameObject.Find("DevTools");
        // Both the panel and the Activate label show the build time as day-month-year followed by
        // hours, minutes and seconds.
        Assert.Equal("14-12-2026 09:00:00", dev.transform.Find("Panel/BuildTime/Value").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("14-12-2026 09:00:00", GameObject.Find("DevTools/Activate/Label").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(_window.activeSelf);
        Assert.True(EasyTouch.GetEnabled());
        // Opening the window turns EasyTouch input off, and one toggle is made per language, 14 in
        // all, with the current English switched on.
        dev.GetComponent<DevToolsController>().ToggleDevToolsWindow();
        Assert.False(EasyTouch.GetEnabled());
        var locales = dev.GetComponentsInChildren<UnityEngine.UI.Toggle>().Where(t => t.transform.parent.name == "Content").ToArray();
        Assert.Equal(14, locales.Length);
        Assert.True(locales.Single(t => t.name == "English").isOn);

        int builds = sprite.BuildCount;
        // Switching to iPadHD sets the tk2d platform, reloads the collection for it and rebuilds
        // sprites once. On the next step the Loader scene comes up and every selectable in the
        // panel is disabled.
        dev.transform.Find("Panel/Platform/iPadHD").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.Equal("iPadHD", tk2dSystem.CurrentPlatform);
        Assert.Equal("iPadHD", collection.loadedPlatform);
        Assert.Equal(builds + 1, sprite.BuildCount);
        Engine.Step();
        Assert.Equal("Loader", Application.loadedLevelName);
        Assert.All(dev.GetComponentsInChildren<UnityEngine.UI.Selectable>(true), s => Assert.False(s.interactable));

        // Back in MainMenu, the panel's button is interactable again.
        Application.LoadLevel("MainMenu");
        Engine.Step(2);
        Assert.True(dev.GetComponentInChildren<UnityEngine.UI.Button>().interactable);
        // The private scene stack is read so its depth can be compared around the language change.
        var scenes = (Stack<string>)SceneManager.Instanse.Get("_scenesStack");
        int depth = scenes.Count;
        // Choosing German loads its table at once and turns English off; the scene then reloads
        // through Loader.
        locales.Single(t => t.name == "German").isOn = true;
        Assert.Equal(depth, scenes.Count); // a reload keeps the one entry for the scene
        Assert.Equal("German", Localization.Instance.CurrentLocalization);
        Assert.Equal("Feuerwehrauto", Localization.Get("title"));
        Assert.False(locales.Single(t => t.name == "English").isOn);
        Engine.Step();
        Assert.Equal("Loader", Application.loadedLevelName);
        // Localization.Instance is shared, so English is restored for the tests that follow.
        Localization.Instance.CurrentLocalization = "English";
        Localization.Instance.LoadLocalization("English");

        // DeleteAllPlayerPrefs clears every stored key, including one set just before.
        PlayerPrefs.SetInt("x", 1);
        dev.GetComponent<DevToolsController>().DeleteAllPlayerPrefs();
        Assert.False(PlayerPrefs.HasKey("x"));
    }

    [Fact]
    public void TheFullVersionButtonIsLaidOutAroundItsCaption()
    {
        GameObject button = null, text = null, bar = null, left = null, right = null;
        // The caption is centred on the button at x = 2 and keeps its own z. The caps sit 0.6
        // either side of x = 2, the bar is scaled to their distance of 1.2, and the collider is
        // 3.2 wide, 2 more than that distance.
        Engine.RegisterScene("MainMenu", () =>
        {
            MainCamera();
            button = Obj("FullVersion", new Vector3(2, 1, 0), typeof(BoxCollider), typeof(Animation));
            button.animation.clip = new AnimationClip { name = "Press", length = 0.2f };
            text = Obj("Text", new Vector3(0, 0, -0.5f), typeof(tk2dTextMesh));
            bar = Obj("Bar", default, typeof(MeshRenderer));
            left = Obj("Left", default, typeof(MeshRenderer));
            right = Obj("Right", default, typeof(MeshRenderer));
            var c = button.AddComponent<FullVersionButtonController>();
            c.Text = text; c.Bar = bar; c.Left = left; c.Right = right;
        });
        Engine.LoadScene("MainMenu");
        Engine.Step();
        Assert.Equal("Full version", text.GetComponent<tk2dTextMesh>().text);
        Assert.Equal(new Vector3(2, 1, -0.5f), text.transform.position);
        Assert.Equal(2 - 0.6f, left.transform.position.x, 3);
        Assert.Equal(2 + 0.6f, right.transform.position.x, 3);
        Assert.Equal(1.2f, bar.transform.localScale.x, 3);
        Assert.Equal(new Vector3(3.2f, 1, 1), ((BoxCollider)button.collider).size);
        // Pressing plays Press forward at speed 1. Releasing sets speed -1, so the clip runs back
        // and stops at its start.
        Press(button.transform.position);
        Assert.Equal(1f, button.animation["Press"].speed);
        Assert.True(button.animation.isPlaying);
        Release();
        Assert.Equal(-1f, button.animation["Press"].speed);
        Engine.Run(1f);
        Assert.False(button.animation.isPlaying); // run back to its start
    }

    [Fact]
    public void WritePropertyWritesNameAndValue()
    {
        // WriteProperty writes the name and then the value for long, string, bool and double, with
        // no spaces between tokens.
        var writer = new LitJson.JsonWriter();
        writer.WriteObjectStart();
        LitJson.Extensions.Extensions.WriteProperty(writer, "id", 7L);
        LitJson.Extensions.Extensions.WriteProperty(writer, "name", "truck");
        LitJson.Extensions.Extensions.WriteProperty(writer, "on", true);
        LitJson.Extensions.Extensions.WriteProperty(writer, "speed", 1.5);
        writer.WriteObjectEnd();
        Assert.Equal("{\"id\":7,\"name\":\"truck\",\"on\":true,\"speed\":1.5}", writer.ToString());
    }

    [Fact]
    public void TheDelayedPopupCompletesAfterItsDelayUnlessHidden()
    {
        DelayMessageView view = null, beside = null;
        Engine.Build(() =>
        {
            MainCamera();
            var library = Obj("Clips").AddComponent<tk2dSpriteAnimation>();
            library.clips = new[] { new tk2dSpriteAnimationClip { name = "delay", frames = new[] { 0, 1, 2, 3, 4 }, fps = 2 } };
            // Each popup gets its own sprite collection and the shared delay clip (five frames at
            // 2 fps) with _delay at 1 s. Beside is placed relative to a renderer at (5, 2).
            DelayMessageView Make(string name, Renderer sender)
            {
                var go = Obj(name, default, typeof(Animation), typeof(tk2dSprite));
                go.GetComponent<tk2dSprite>().Collection = Obj(name + "Sprites").AddComponent<tk2dSpriteCollectionData>();
                go.AddComponent<tk2dSpriteAnimator>().Library = library;
                go.animation.AddClip(new AnimationClip(), "InfoPopUpShow");
                go.animation.AddClip(new AnimationClip(), "InfoPopUpShowHide");
                var v = go.AddComponent<DelayMessageView>().Set("_delay", 1f).Set("_senderRenderer", sender);
                v.Text = Obj(name + "Text", default, typeof(tk2dTextMesh));
                v.Text.GetComponent<tk2dTextMesh>().text = "Wait";
                v.Right = Obj(name + "Right", default, typeof(MeshRenderer));
                return v;
            }
            view = Make("Popup", null);
            beside = Make("Beside", Obj("Sender", new Vector3(5, 2, 0), typeof(MeshRenderer)).renderer);
        });
        int completed = 0;
        view.OnComplete += () => completed++;
        // The popup without a sender stays at the origin. Beside, checked after the fifth step,
        // moves to x = 5 - 0.4 - 1 at the sender's height.
        Engine.Step(4);
        Assert.Equal(Vector3.zero, view.transform.position);
        Engine.Step();
        Assert.Equal(new Vector3(0, 0, 0), view.transform.position);
        Assert.Equal(new Vector3(5 - 0.4f - 1, 2, 0), beside.transform.position);

        // Show plays InfoPopUpShow and the delay sprite clip; after the 1 s delay, OnComplete
        // fires once.
        view.Show();
        Assert.True(view.animation.IsPlaying("InfoPopUpShow"));
        Assert.True(view.GetComponent<tk2dSpriteAnimator>().IsPlaying("delay"));
        Engine.Run(1.1f);
        Assert.Equal(1, completed);
        // Showing again and hiding after 0.5 s plays InfoPopUpShowHide and leaves the sprite clip
        // at frame 3. No second completion follows, since the delay was cut short.
        view.Hide();
        view.Show();
        Engine.Run(0.5f);
        view.Hide();
        Assert.Equal("InfoPopUpShowHide", view.animation.Played.Last());
        Assert.Equal(3, view.GetComponent<tk2dSpriteAnimator>().CurrentFrame);
        Engine.Run(1f);
        Assert.Equal(1, completed);
    }

    [Fact]
    public void ProgressBarFillsInStepsAndIsFullWhenDisabled()
    {
        tk2dUIProgressBar bar = null;
        Engine.Build(() => bar = Obj("Bar", default, typeof(tk2dUIProgressBar), typeof(ProgressBar)).GetComponent<tk2dUIProgressBar>());
        Engine.Step();
        var start = bar.Value;
        Assert.InRange(start, 0.05f, 0.6f);
        Engine.Run(0.6f);
        Assert.InRange(bar.Value - start, 0.15f, 1f);
        bar.GetComponent<ProgressBar>().enabled = false;
        Assert.Equal(1f, bar.Value);
    }

    [Fact]
    public void TheHintAnimationAppliesTheSpriteTheMessageCarried()
    {
        tk2dSprite sprite = null;
        Engine.Build(() =>
        {
            var hint = Obj("Hint", default, typeof(Animation), typeof(tk2dSprite), typeof(HintController));
            var clip = new AnimationClip { length = 0.5f };
            // The clip's Change event at 0.25 s is the moment the sprite takes the id carried by
            // ChangeHint.
            clip.AddEvent(new AnimationEvent { time = 0.25f, functionName = "Change" });
            hint.animation.AddClip(clip, "HintSwap");
            sprite = hint.GetComponent<tk2dSprite>();
        });
        Engine.Step();
        // The message data 4 starts HintSwap. The sprite is still 0 at 0.1 s and becomes 4 after
        // the event at 0.25 s.
        SceneMessenger.Instance.Send("ChangeHint", null, 4);
        Assert.True(sprite.animation.IsPlaying("HintSwap"));
        Engine.Run(0.1f);
        Assert.Equal(0, sprite.spriteId);
        Engine.Run(0.3f);
        Assert.Equal(4, sprite.spriteId);
    }

    [Fact]
    public void TheHelpingHandRepeatsUntilTheEngineStartsAndIsRemembered()
    {
        GameObject hand = null;
        Animation handAnimation = null;
        Engine.RegisterScene("Car", () =>
        {
            hand = Obj("Hand", default, typeof(Animation));
            handAnimation = hand.animation;
            handAnimation.AddClip(new AnimationClip { length = 0.3f }, "Show");
            handAnimation.AddClip(new AnimationClip { length = 0.3f }, "FadeOut");
            hand.SetActive(false);
            var progress = Obj("Progress", default, typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
            Obj("Helper").AddComponent<HelpingHandController>().Set("_handAnimation", handAnimation)
                .Set("_progressAnimation", progress.GetComponent<tk2dSpriteAnimator>()).Set("_hand", hand).Set("_waitingTimeAfter", 1f);
        });
        Engine.LoadScene("Car");
        // Within 0.6 s the hand is shown and plays Show once. With _waitingTimeAfter at 1 s, it
        // plays Show again after another second.
        Engine.Run(0.6f);
        Assert.True(hand.activeSelf);
        Assert.Equal(new[] { "Show" }, handAnimation.Played);
        Engine.Run(1f);
        Assert.Equal(new[] { "Show", "Show" }, handAnimation.Played);
        // onEngineStart marks the shared HandController as called and fades the hand out; the hand
        // is inactive after 1.1 s.
        SceneMessenger.Instance.Send("onEngineStart");
        Assert.True(HandController.Instance.IsCalled);
        Assert.Equal("FadeOut", handAnimation.Played.Last());
        Engine.Run(1.1f);
        Assert.False(hand.activeSelf);

        // Because HandController remembers the call, reloading Car leaves the hand hidden and
        // plays nothing.
        Application.LoadLevel("Car");
        Engine.Run(2f);
        Assert.False(hand.activeSelf);
        Assert.Empty(handAnimation.Played);
    }

    [Fact]
    public void TheProgressHandIsShownOnceOnly()
    {
        GameObject hand = null;
        tk2dAnimatedSprite progress = null;
        Engine.RegisterScene("Crane", () =>
        {
            hand = Obj("Hand", default, typeof(Animation));
            hand.animation.AddClip(new AnimationClip { length = 0.3f }, "Show");
            hand.animation.AddClip(new AnimationClip { length = 0.3f }, "FadeOut");
            hand.SetActive(false);
            progress = Obj("Progress").AddComponent<tk2dAnimatedSprite>();
            progress.anim = Obj("Clips").AddComponent<tk2dSpriteAnimation>();
            progress.anim.clips = new[] { new tk2dSpriteAnimationClip { name = "fill", frames = new[] { 0, 1 }, fps = 4, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once } };
            Obj("Helper").AddComponent<HelpingHandProgressController>().Set("_handAnimation", hand.animation)
                .Set("_progressAnimation", progress).Set("_hand", hand);
        });
        Engine.LoadScene("Crane");
        Assert.False(HandController.Instance.IsCalled);
        // The progress helper marks HandController as called on its first step, before the hand
        // appears.
        Engine.Step();
        Assert.True(HandController.Instance.IsCalled);
        Engine.Run(0.6f);
        Assert.True(hand.activeSelf);
        // The fill clip plays once, two frames at 4 fps taking 0.5 s; when it ends, the hand fades
        // out.
        progress.Play();
        Engine.Run(0.6f);
        Assert.Equal(new[] { "Show", "FadeOut" }, hand.animation.Played);
        // Reloading Crane keeps the hand hidden, since the call is remembered.
        Application.LoadLevel("Crane");
        Engine.Run(1f);
        Assert.False(hand.activeSelf);
    }

    [Fact]
    public void Tk2dHelpers()
    {
        tk2dSprite sprite = null;
        tk2dTextMesh text = null;
        tk2dUISpriteAnimator animator = null;
        Engine.Build(() =>
        {
            Obj("UI", default, typeof(tk2dUIManager));
            sprite = Obj("Sprite", default, typeof(tk2dSprite), typeof(tk2dAnimationAdapter)).GetComponent<tk2dSprite>();
            text = Obj("Text", default, typeof(tk2dTextMesh), typeof(tk2dAnimationAdapter)).GetComponent<tk2dTextMesh>();
            var library = Obj("Clips").AddComponent<tk2dSpriteAnimation>();
            library.clips = new[] { new tk2dSpriteAnimationClip { name = "spin", frames = new[] { 0, 1, 2, 3 }, fps = 10 } };
            animator = Obj("Spinner", default, typeof(tk2dSprite)).AddComponent<tk2dUISpriteAnimator>();
            animator.Library = library;
        });
        Engine.Step();
        var adapter = sprite.GetComponent<tk2dAnimationAdapter>();
        // A colour with alpha 0 is copied to the sprite and hides its renderer; the scale is
        // copied as well.
        adapter.color = new Color(1, 0, 0, 0);
        adapter.scale = new Vector3(2, 2, 2);
        Engine.Step();
        Assert.Equal(adapter.color, sprite.color);
        Assert.Equal(adapter.scale, sprite.scale);
        Assert.False(sprite.renderer.enabled);
        var textAdapter = text.GetComponent<tk2dAnimationAdapter>();
        text.text = "abc";
        // With the text adapter's x scale at 3, "abc" renders 0.9 wide.
        textAdapter.scale = new Vector3(3, 1, 1);
        Engine.Step();
        Assert.Equal(0.9f, text.renderer.bounds.size.x, 3);

        animator.Play("spin");
        // The sprite leaves frame 0 within six steps at time scale 0, so the UI animator advances
        // without scaled time. The scale is restored afterwards because it is global.
        Time.timeScale = 0;
        Engine.Step(6);
        Assert.NotEqual(0, animator.Sprite.spriteId);
        Time.timeScale = 1;

        // ToString lists phase, finger id, position, delta and delta time, separated by commas.
        var touch = new tk2dUITouch(new Touch { phase = TouchPhase.Moved, fingerId = 2, position = new Vector2(1, 2), deltaPosition = new Vector2(0, 1), deltaTime = 0.5f });
        Assert.Equal("Moved,2,(1.0, 2.0),(0.0, 1.0),0.5", touch.ToString());
    }
}
