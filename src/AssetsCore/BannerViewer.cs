/*
 * Decides once per Awake whether the current scene gets a marketplace banner, a rating prompt or
 * nothing, and ends by invoking Close. UpdateScene must run before Awake to record the scene name;
 * DoCloseView clears that name again. A static counter and a static list of visited scenes are
 * shared by every instance. The first visit to a scene shows a banner, and later visits show
 * something only when the counter runs down. Owned or free purchases never see banners and may get
 * only the rating prompt. Any opened view closes the viewer through its hide event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AssetsCore {
public class BannerViewer: MonoBehaviour
{
    /// <summary>
    /// One counter for all scenes, not one per scene. Example with BannerShowPeriod 3: a first
    /// visit sets it to 3, the next visits bring it to 2 and then 1 and close, and the one after
    /// reaches 0, resets it to 3 and shows a view.
    /// </summary>
    protected static int                _bannerCounter;
    /// <summary>
    /// Scenes seen since startup; a scene that is not yet listed takes the first-visit path.
    /// </summary>
    protected static List<string>       _showInScene = new List<string>();

    [SerializeField]
    private GameObject                  _bannerView;
    [SerializeField]
    private GameObject                  _ratingView;
    [SerializeField]
    private UnityEngine.Events.UnityEvent   Close = new UnityEngine.Events.UnityEvent();

    [SerializeField]
    private string                      _purchaseId = "unlocked";

    /// <summary>
    /// Null makes Awake close at once; set by UpdateScene and cleared by DoCloseView.
    /// </summary>
    private static string sceneName;

    public void        Awake()
    {
        // The `is` test also fails when Banners is null.
        if (!Marketplace.IsLoad || sceneName == null || !(Marketplace.Banners is List<Banner>)) {
            DoCloseView();
            return;
        }

        var                     Config = BuildConfigLoader.LoadConfiguration();
        BuildConfigCollection.PurchaseInfo   purchase;
        
        purchase = Config.GetPurchase(_purchaseId);
        // Owned or free purchases take this rating-only path and return before banner selection.
        if (purchase != null && Config.FreePurchases || PlayerPrefs.GetInt("purchased", -1) == 1 || purchase.Type == BuildConfigCollection.PurchaseType.Free) {
            // Subscription owners never see the rating prompt; other owners may, but never a
            // banner. Either way the viewer closes unless the prompt opened.
            if (purchase.Type != BuildConfigCollection.PurchaseType.Subscribe) {
                if (!RateUs.IsRated) {
                    if (_showInScene.Contains(sceneName)) {
                        // Pre-decrement, so the prompt opens on the visit that brings the counter
                        // to zero.
                        if (--_bannerCounter <= 0) {
                            _bannerCounter = Marketplace.BannerShowPeriod;
                            OpenRatingView();
                            return;
                        }
                    }
                    else {
                        _bannerCounter = Marketplace.BannerShowPeriod;
                        _showInScene.Add(sceneName);
                    }
                }
            }
            DoCloseView();
            return;
        }

        // Takes the first banner whose "scene" parameter, split on commas, lists the scene
        // exactly; "Menu,Level1" matches Level1, but " Level1" with a space does not.
        var     banner = Marketplace.Banners.Find(it => {
            return it.Params.ContainsKey("scene") && it.Params["scene"].Split(new [] { ',' }).ToList().Contains(sceneName);
        });
        if (banner != null) {
            Debug.Log(banner.Id);
        }
        else {
            if (Debug.isDebugBuild) {
                Debug.LogError("Banner is null: " + sceneName);
            }

            DoCloseView();
            return;
        }

        // On a first visit the banner is shown without checking the counter.
        if (!_showInScene.Contains(sceneName)) {
            _bannerCounter = Marketplace.BannerShowPeriod;
            _showInScene.Add(sceneName);
            OpenBannerView(banner);
        }
        else if (--_bannerCounter <= 0) {
            _bannerCounter = Marketplace.BannerShowPeriod;

            // With int arguments the upper bound is exclusive, so this gives 0 or 1: an even
            // choice between a banner and the rating prompt, with a banner shown instead once the
            // app is rated.
            switch (UnityEngine.Random.Range(0, 2))
            {
                case 0:
                    OpenBannerView(banner);
                    break;

                case 1:
                    if (!RateUs.IsRated) {
                        OpenRatingView();
                    }
                    else {
                        OpenBannerView(banner);
                    }
                    break;

                default:
                    Debug.Log("Bug");
                    DoCloseView();
                    break;
            }
        }
        else {
            DoCloseView();
        }
    }

    /// <summary>
    /// The banner prefab becomes a child at local origin, and Close fires only when that view
    /// hides.
    /// </summary>
    protected void          OpenBannerView(Banner banner)
    {
        var     view = Instantiate(_bannerView) as GameObject;
        
        view.transform.parent = transform;
        view.transform.localPosition = new Vector3(0, 0, 0);

        var     viewController = view.GetComponent<BannerView>();
        viewController.Init(banner);
        viewController._onHide.AddListener(DoCloseView);
        viewController.Show();
    }

    protected void          OpenRatingView()
    {
        // Without a rating prefab the viewer closes immediately instead of showing nothing.
        if (_ratingView == null) {
            Debug.LogError("RatingView is null: " + sceneName);
            DoCloseView();
            return;
        }

        var     view = Instantiate(_ratingView) as GameObject;
        
        view.transform.parent = transform;
        view.transform.localPosition = new Vector3(0, 0, 0);

        var     viewController = view.GetComponent<AbstractView>();
        viewController._onHide.AddListener(DoCloseView);
        viewController.Show();
    }

    protected void          DoCloseView()
    {
        // Cleared so a later Awake closes until UpdateScene records a scene again.
        sceneName = null;
        Close.Invoke();
    }

    public static void      UpdateScene()
    {
        sceneName = Application.loadedLevelName;
        Debug.Log("BannerViewer.UpdateScene: " + sceneName);
    }
}

} // namespace AssetsCore
