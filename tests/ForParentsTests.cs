/*
 * Runs the parents' page controller end to end. Page builds the object tree the controller
 * expects: an app-button prefab, star and link buttons, a hidden subscription form and a
 * preloader, with the references passed by field name. The first test waits for the download, then
 * checks the listed apps, the links that taps open, the rating, and each subscription failure
 * before a successful post. The second sends HTTP through a proxy on a closed local port, so the
 * download fails and the preloader keeps its offline message.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ForParentsTests : EngineTest
{
    /// <summary>
    /// Creates the object through Obj and parents it only when a parent is given. Passing null
    /// leaves it at the scene root, which is how the form and the preloader are made.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 position = default, params System.Type[] components)
    {
        var go = Obj(name, position, components);
        if (parent != null) go.transform.parent = parent.transform;
        return go;
    }
    static GameObject Button(GameObject parent, string name, float x, float y) =>
        Child(parent, name, new Vector3(x, y, 0), typeof(BoxCollider));

    GameObject _form, _preloader;

    void Page()
    {
        // The prefab is built as an asset, not in the scene. The first test expects its instances
        // under More Games Block as AppButton_0 and AppButton_1, each Sprite child given a 96 px
        // wide texture.
        var prefab = Engine.Asset(() =>
        {
            var b = Obj("AppButton", default, typeof(BoxCollider));
            Child(b, "Sprite", default, typeof(tk2dSpriteFromTexture));
            return b;
        });
        Engine.Build(() =>
        {
            MainCamera();
            var page = Obj("Page");
            var games = Child(page, "More Games Block", new Vector3(-4, 2, 0), typeof(BoxCollider));
            games.GetComponent<BoxCollider>().size = new Vector3(8, 1, 1);
            Child(page, "ScrollableArea", default, typeof(tk2dUIScrollableArea));
            Child(page, "Under Games Block", new Vector3(0, -1, 0));
            var border = Child(page, "Border");
            foreach (var n in new[] { "Bottom", "BottomLeft", "BottomRight" }) Child(border, n);
            Child(border, "Left", default, typeof(tk2dTiledSprite));
            Child(border, "Right", default, typeof(tk2dTiledSprite));
            Child(Child(page, "ContentArea"), "Background", default, typeof(tk2dTiledSprite));
            // Stars land at x = -3 through 1, each with an inactive On child that a tap on the
            // star can switch on.
            for (int i = 1; i <= 5; i++) Child(Button(page, "RatingStar_" + i, -4 + i, -2), "On").SetActive(false);
            foreach (var (n, x) in new[] { ("Subscribe", -4f), ("Rate", -2f), ("Contact", 0f), ("Privacy", 2f) }) Button(page, n, x, -3);
            _form = Child(null, "SubscribeForm");
            Child(Child(_form, "Header"), "Dummy");
            Child(Child(_form, "Body"), "ConfirmAge", default, typeof(tk2dUIToggleControl));
            Child(Child(_form, "Form"), "Input", default, typeof(tk2dUITextInput));
            Button(_form, "PostEmail", 3, 3);
            Button(_form, "CloseSubscribe", 4, 3);
            _form.SetActive(false);
            _preloader = Child(null, "Preloader");
            Child(_preloader, "Text", default, typeof(tk2dTextMesh));
            // Title and Stars are created inline as arguments. Page/Rate is found by path while
            // the page is still active, since GameObject.Find does not see inactive objects.
            Obj("Controller").AddComponent<ForParentsController>().Set("_appButtonPrefab", prefab)
                .Set("_moreGamesBlockTitle", Child(page, "Title")).Set("_rateButton", GameObject.Find("Page/Rate"))
                .Set("_rateStars", Child(page, "Stars")).Set("_preloader", _preloader).Set("_subscribeForm", _form);
        });
    }

    string PreloaderText => _preloader.transform.Find("Text").GetComponent<tk2dTextMesh>().text;
    /// <summary>
    /// Matches any event recorded so far, so each check depends on that name not having been logged
    /// earlier in the same test.
    /// </summary>
    static bool Tracked(string name) => AppMetrica.Instance.Events.Any(e => e.Key == name);

    [Fact]
    public void TheParentsPageListsTheStoresAppsAndHandlesRatingAndSubscription()
    {
        var server = Server;
        Page();
        Engine.Step();
        Assert.Equal("Content is loading. Please wait.", PreloaderText);
        StepUntil(() => ForParentsHelper.Instance.DownloadFinished);
        Engine.Step();
        Assert.False(_preloader.activeSelf);
        var apps = GameObject.Find("More Games Block").GetComponentsInChildren<BoxCollider>().Where(c => c.name.StartsWith("AppButton")).ToArray();
        Assert.Equal(new[] { "AppButton_0", "AppButton_1" }, apps.Select(a => a.name));
        Assert.Equal(96, GameObject.Find("AppButton_0/Sprite").GetComponent<tk2dSpriteFromTexture>().texture.width);
        Assert.True(GameObject.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().ContentLength > 0);

        Tap(apps[1].transform.position);
        Tap(GameObject.Find("RatingStar_4").transform.position);
        Assert.True(GameObject.Find("RatingStar_4/On").activeSelf);
        // Star 4's On is active, but star 5's stays inactive, so Find returns null for it.
        Assert.Null(GameObject.Find("RatingStar_5/On"));
        // After the 4-star choice, Rate opens a store page; after 2 stars it opens a mail link
        // with a subject, which is why that URL is checked only by prefix. The tap order fixes the
        // order of the opened URLs checked below.
        Tap(GameObject.Find("Rate").transform.position);
        Tap(GameObject.Find("RatingStar_2").transform.position);
        Tap(GameObject.Find("Rate").transform.position);
        Tap(GameObject.Find("Contact").transform.position);
        Tap(GameObject.Find("Privacy").transform.position);
        Assert.Equal(new[] { "market://details?id=com.studio.castle", "market://details?id=com.studio.firetruck" }, Engine.OpenedUrls.Take(2));
        Assert.StartsWith("mailto:info@studio.example?subject=", Engine.OpenedUrls[2]);
        Assert.Equal(new[] { "mailto:info@studio.example", "http://studio.example/privacy/" }, Engine.OpenedUrls.Skip(3));

        Tap(GameObject.Find("Subscribe").transform.position);
        Assert.True(_form.activeSelf);
        var post = GameObject.Find("SubscribeForm/PostEmail").transform.position;
        // With the age toggle off the post is refused; next, an address without a domain is
        // refused. Only the third attempt, with both fixed, is sent.
        Tap(post);
        Assert.True(Tracked("Subscriber Age Not Confirmed"));
        _form.GetComponentInChildren<tk2dUIToggleControl>().IsOn = true;
        var input = _form.GetComponentInChildren<tk2dUITextInput>();
        input.Text = "parent@";
        Tap(post);
        Assert.True(Tracked("Subscriber Email Not Valid"));
        input.Text = "parent@mail.example";
        int posts = server.Posts.Count;
        Tap(post);
        Assert.False(_form.activeSelf);
        StepUntil(() => PlayerPrefs.GetInt("ForParentsSubscribed", 0) == 1);
        // The form body is URL-encoded, so @ becomes %40.
        Assert.Equal(new System.Collections.Generic.KeyValuePair<string, string>("/forparents/subscribe", "email=parent%40mail.example"), server.Posts[posts]);
        // The window's view event is timed and ends when the form closes, so it carries a timeout
        // value.
        Assert.Contains(AppMetrica.Instance.Events, e => e.Key == "View Subscribe Window" && e.Value.ContainsKey("timeout"));
        // Once the flag is stored, a further post with the age confirmed reports an
        // already-subscribed event instead.
        Tap(GameObject.Find("Subscribe").transform.position);
        _form.GetComponentInChildren<tk2dUIToggleControl>().IsOn = true;
        Tap(post);
        Assert.True(Tracked("Subscriber Already Subscribed"));
    }

    [Fact]
    public void WithTheServerDownThePageAsksForAConnection()
    {
        var proxy = System.Net.Http.HttpClient.DefaultProxy;
        // Port 0 lets the system pick a free port. Stopping the listener leaves that port closed,
        // so every request sent through the proxy is refused.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:" + port);
        try
        {
            Page();
            Engine.Step();
            // The helper still reports finished after a failed download; the preloader then stays
            // active and shows the offline text.
            StepUntil(() => ForParentsHelper.Instance.DownloadFinished);
            Engine.Step();
            Assert.Equal("Content was not loaded. Please, connect to the internet.", PreloaderText);
            Assert.True(_preloader.activeSelf);
        }
        finally { System.Net.Http.HttpClient.DefaultProxy = proxy; }
    }
}
