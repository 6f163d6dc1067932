/*
 * Builds a parents' screen from data that a shared helper downloads and keeps in player
 * preferences, and handles taps on its buttons. Until the helper reports the download finished and
 * the stored JSON exists, Update shows a waiting or offline message. It then parses the data once,
 * drops apps with no usable link for the current store, and lays the rest out as a grid of image
 * buttons. A single tap handler dispatches on the tapped object's name to rating, review, contact,
 * privacy, subscription and app-page actions. The store set on the helper decides which link each
 * action opens.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System;

public class ForParentsController : MonoBehaviour
{
    #region Editor Public Properties
	
	[SerializeField]
	private GameObject _appButtonPrefab;
	
	[SerializeField]
	private GameObject _moreGamesBlockTitle;
	
	[SerializeField]
	private GameObject _rateButton;
	
	[SerializeField]
	private GameObject _rateStars;
	
	[SerializeField]
	private GameObject _preloader;
	
	[SerializeField]
	private GameObject _subscribeForm;
	
	/// <summary>
	/// Apps per grid row. DrawApps divides by it, so it must stay above zero.
	/// </summary>
	[SerializeField]
	private int _columsForApps = 5;
	
	#endregion Editor Public Properties
	
	#region Private Properties
	
	private ForParentsData _forParentsData;
	
    /// <summary>
    /// Set once the data has been parsed and drawn, so the grid is built only once for the life of
    /// this component.
    /// </summary>
    private bool _drawed;

    private GameObject _confirmAge;
	
	/// <summary>
	/// Last star chosen, from 1 to 5. It stays 0 until a star is tapped, and at 0 Rate sends the
	/// user to the problem-report mail.
	/// </summary>
	private int _rating;
	
	private string _reviewURL = "http://studio-feedback.example/clients/widgets/YOUR_WIDGET_ID.html";
	
	private string _contactURL = "mailto:info@studio.example";
	
	private string _privacyURL = "http://studio.example/privacy/";
	
	private string _negativeReviewURL = "mailto:info@studio.example?subject=Report%20a%20problem&body=If%20you%20have%20any%20problems%20or%20dislikes%20with%20our%20app%20don't%20hesitate%20to%20contact%20us.";
	
	#endregion Private Properties
	
	#region MonoBehaviour Methods
	
    private void Start()
    {
        // Expects the age toggle under the subscribe form's second child. A different hierarchy
        // makes this lookup fail at start.
        _confirmAge = _subscribeForm.transform.GetChild(1).FindChild("ConfirmAge").gameObject;
        // Rating controls stay hidden until data has been drawn, because Rate reads review links
        // from the parsed data.
        _rateButton.SetActive(false);
		_rateStars.SetActive(false);
    }
    
    private void OnEnable()
    {
        EasyTouch.On_SimpleTap += OnButtonClicked;
    }

    private void OnDisable()
    {
        EasyTouch.On_SimpleTap -= OnButtonClicked;
    }

    /// <summary>
    /// Unsubscribing again after OnDisable is harmless, because removing a handler that is no
    /// longer attached leaves the event unchanged.
    /// </summary>
    private void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= OnButtonClicked;
    }
    
	private void Update()
    {
        // waiting for data if data download is not finished
		if (!ForParentsHelper.Instance.DownloadFinished)
		{
			// While waiting, the message is rewritten and committed on every frame.
			_preloader.transform.FindChild("Text").GetComponent<tk2dTextMesh>().text = "Content is loading. Please wait.";
            _preloader.transform.FindChild("Text").GetComponent<tk2dTextMesh>().Commit();
            _preloader.SetActive(true);
        }
        else
        {
            // extract data from PlayerPrefs and show
            // information on display
            // don't do it twice
            if (!_drawed)
            {
                // The helper can finish without storing any data. In that case the offline message
                // below stays up and this check repeats each frame.
                if (PlayerPrefs.HasKey(ForParentsHelper.Instance.PrefKeyForParentsData))
                {
                    _preloader.SetActive(false);
                    _forParentsData = JsonMapper.ToObject<ForParentsData>(PlayerPrefs.GetString(ForParentsHelper.Instance.PrefKeyForParentsData));
                    
                    // The index advances only when nothing is removed, so the item shifted into
                    // slot i is checked next. For example, removing app 2 of 4 keeps i at 2 for
                    // the former app 3.
                    for (int i = 0; i < _forParentsData.apps.Count;)
                    {
                        // Starts empty, so an unknown store, which leaves the link untouched, also
                        // counts as a dummy and is dropped.
                        string url = string.Empty;
                        GetUrlToApp(i, ref url);
                        
                        // delete dummy-application
                        if (url.Length < 10)
                            _forParentsData.apps.RemoveAt(i);
                        else
                            ++i;
                    }
                    
                    _rateStars.SetActive(true);
                    _rateButton.SetActive(true);
                    
                    // Button names come from positions in this filtered list, and the tap handler
                    // later matches against those names.
                    DrawApps();
                    _drawed = true;
                }
                else
                {
                    _preloader.transform.FindChild("Text").GetComponent<tk2dTextMesh>().text = "Content was not loaded. Please, connect to the internet.";
                    _preloader.transform.FindChild("Text").GetComponent<tk2dTextMesh>().Commit();
                    _preloader.SetActive(true);
                }
            }
        }
    }

    #endregion MonoBehaviour Methods
    
    public void OnButtonClicked(Gesture gesture)
    {
        // Taps on nothing are ignored. The tapped object's name alone selects the action, so
        // renaming scene objects changes what a tap does.
        if (gesture.pickObject != null)
        {
            string objName = gesture.pickObject.name;
            switch (objName)
            {
                // open subscribe form
                case "Subscribe":
                    Subscribe();
                    break;
                
                 // rate button pressed
                case "Rate":
                    Rate();
                    break;
                    
                // contact button pressed
                case "Contact":
                    Contact();
                    break;
                    
                // privacy button pressed
                case "Privacy":
                    Privacy();
                    break;
                
                // post button pressed
                case "PostEmail":
                    PostEmail();
                    break;
                
                // hide subscribe form
                case "CloseSubscribe":
                    _subscribeForm.SetActive(false);
                    // Closes the timed event begun in Subscribe.
                    AssetsCore.EventTracker.EndTimed("View Subscribe Window");
                    break;
                
                // processing RATING stars
                case "RatingStar_1":
                    SetRating(1);
                    break;
                    
                case "RatingStar_2":
                    SetRating(2);
                    break;
                    
                case "RatingStar_3":
                    SetRating(3);
                    break;
                    
                case "RatingStar_4":
                    SetRating(4);
                    break;
                    
                case "RatingStar_5":
                    SetRating(5);
                    break;
                
                default:
                    // open the page of the pressed application
                    if (_forParentsData != null)
                    {
                        // Matches the names "AppButton_<index>" given in DrawApps. The index
                        // points into the filtered list, so ViewApp resolves the same app that was
                        // drawn.
                        for (int i = 0; i < _forParentsData.apps.Count; i++)
                        {
                            if (objName.Equals("AppButton_" + i))
                            {
                                ViewApp(i);
                            }
                        }
                    }
                    break;
            }
        }   
    }

    /// <summary>
    /// Only a rating of 4 or 5 opens the store review page. A rating of 1 to 3, or no rating yet,
    /// opens the problem-report mail instead.
    /// </summary>
    private void Rate()
    {
        // Amazon and Samsung fall back to the Play link when their own link is under 10
        // characters. Any result still under 10 characters, including the empty one left by an
        // unknown store, becomes the default review address.
        string reviewLink = string.Empty;
        
        // select store
        switch(ForParentsHelper.Instance.Store)
        {
            case StoreType.iOS:
                reviewLink = _forParentsData.reviewLinks.appStore;
                break;
                
            case StoreType.Google:
                reviewLink = _forParentsData.reviewLinks.playMarket;
                break;
                
            case StoreType.Amazon:
                reviewLink = _forParentsData.reviewLinks.amazon.Length < 10 ?
                    _forParentsData.reviewLinks.playMarket : _forParentsData.reviewLinks.amazon;
                break;
                
            case StoreType.Samsung:
                reviewLink = _forParentsData.reviewLinks.samsung.Length < 10 ?
                    _forParentsData.reviewLinks.playMarket : _forParentsData.reviewLinks.samsung;
                break;
                
            case StoreType.WindowsPhone:
                reviewLink = _forParentsData.reviewLinks.windowsphone;
                break;

            case StoreType.Windows8:
                reviewLink = _forParentsData.reviewLinks.windows8;
                break;

            default:
                Debug.LogError("UNCORRECT STORE!!!");
                break;
        }
        
        // correct review link
        // if it uncorrect getting default value
        if (reviewLink.Length < 10)
            reviewLink = _reviewURL;
        
        
        // check if user is unsatisfied
        if (_rating > 3)
            Application.OpenURL(reviewLink);
        else
            Application.OpenURL(_negativeReviewURL);

        AssetsCore.EventTracker.Log("App Rated");
    }

    private void SetRating(int rating)
    {
        _rating = rating;
        // Stars are looked up by name each time, and child 0 is their filled look. For example,
        // rating 3 turns on stars 1 to 3 and turns off stars 4 and 5.
        for (int i = 1; i <= rating; i++)
            GameObject.Find("RatingStar_" + i).transform.GetChild(0).gameObject.SetActive(true);

        for (int i = rating + 1; i <= 5; i++)
            GameObject.Find("RatingStar_" + i).transform.GetChild(0).gameObject.SetActive(false);
        
        AssetsCore.EventTracker.Log("Choose Rating " + rating); 
    }

    private void Subscribe()
    {
        // The age toggle is cleared on every opening, so the box must be ticked again before each
        // post.
        _confirmAge.GetComponent<tk2dUIToggleControl>().IsOn = false;
        _subscribeForm.SetActive(true);
        AssetsCore.EventTracker.LogTimed("View Subscribe Window");
    }
    
    private void PostEmail()
    {
        // If the age box is unticked or the address is invalid, only a log entry is written; the
        // form stays open and its timed event keeps running.
        if (_confirmAge.GetComponent<tk2dUIToggleControl>().IsOn == true)
        {
            // extract subscribe email
            string subscribeEmail = _subscribeForm.transform.FindChild("Form").GetComponentInChildren<tk2dUITextInput>().Text;
            
            // correct email
            if (ForParentsHelper.IsValidEmail(subscribeEmail))
            {            
                // do not subscribe if user just have already subscribed
                if (PlayerPrefs.GetInt(ForParentsHelper.Instance.PrefKeySubscribed, 0) == 0 ||
                    PlayerPrefs.GetString(ForParentsHelper.Instance.PrefKeySubscribeEmail, string.Empty) != subscribeEmail)
                {
                    // A new subscription happens when none is recorded or when the address differs
                    // from the stored one. The flag is written as 0 here, so this method by itself
                    // never marks an address as subscribed.
                    PlayerPrefs.SetString(ForParentsHelper.Instance.PrefKeySubscribeEmail, subscribeEmail);
                    PlayerPrefs.SetInt(ForParentsHelper.Instance.PrefKeySubscribed, 0);
                    
                    // send to server
                    ForParentsHelper.Instance.Subscribe();
                    _subscribeForm.SetActive(false);
                    AssetsCore.EventTracker.Log("Subscribed");
                    AssetsCore.EventTracker.EndTimed("View Subscribe Window");
                }
                else
                {
                    _subscribeForm.SetActive(false);
                    AssetsCore.EventTracker.Log("Subscriber Already Subscribed");
                    AssetsCore.EventTracker.EndTimed("View Subscribe Window");
                }
            }
            else
            {
                AssetsCore.EventTracker.Log("Subscriber Email Not Valid");
            }
        }
        else
        {
            AssetsCore.EventTracker.Log("Subscriber Age Not Confirmed");
        }
    }

    private void Contact()
    {
        Application.OpenURL(_contactURL);
        AssetsCore.EventTracker.Log("Redirect To Contact Page");
    }
    
    private void Privacy()
    {
        Application.OpenURL(_privacyURL);
        AssetsCore.EventTracker.Log("Redirect To Privacy Page");
    }

	// process view application
	// get URL and open web browser
	private void ViewApp(int index)
	{
		// This initial link is kept only when GetUrlToApp meets an unknown store, which leaves the
		// passed link unchanged.
		string url = "http://studio.example/";

		GetUrlToApp(index, ref url);
		Application.OpenURL(url);
        AssetsCore.EventTracker.Log("Open Application URL: " + url);
	}

    // draw applications
    private void DrawApps()
    {
        // do nothing if apps is empty
        if (_forParentsData.apps.Count == 0)
        {
            return;
        }
        
        _moreGamesBlockTitle.SetActive(true);
        
        // prepare scene objects
        float gameObjectSizeRelation = Camera.main.orthographicSize * 2.0f / 768.0f;
        // The scale turns image pixels into world units against a 768-pixel-high layout: with an
        // orthographic size of 3.84, one pixel is 0.01 units. The grid is parented to the object
        // named More Games Block and spans the width of its box collider.
        GameObject appsGameObject = GameObject.Find("More Games Block");
        
        // calculate positions and attach to scene
        float drawAppAreaWidth = appsGameObject.GetComponent<BoxCollider>().size.x;
        float diffrence = 0;
        
        for(int i = 0; i < _forParentsData.apps.Count; i++)
        {
            // Each app image arrives as base64. The helper splits it into width, height and PNG
            // bytes, the texture is sized from those values, and LoadImage then fills it.
            Dictionary<string, object> separatedData = ForParentsHelper.DivideDimensionedPngToComponents(Convert.FromBase64String(_forParentsData.apps[i].image));
            Texture2D appTexture = new Texture2D((UInt16)separatedData["width"], (UInt16)separatedData["height"]);
		    
            appTexture.LoadImage((byte[])separatedData["png"]);
            
            // add new button object
            GameObject appButton = (GameObject)Instantiate(_appButtonPrefab);
            appButton.name = "AppButton_" + i;
            appButton.transform.parent = appsGameObject.transform;

            // prepare BoxCollider for the game object
            appButton.GetComponent<BoxCollider>().size = new Vector3(
                appTexture.width * gameObjectSizeRelation,
                appTexture.height * gameObjectSizeRelation,
                1);

            // change sprite image
            GameObject.Find(appButton.name + "/Sprite").GetComponent<tk2dSpriteFromTexture>().Create(
                    tk2dSpriteCollectionSize.ForResolution(appTexture.height * gameObjectSizeRelation / 2.0f , appTexture.width, appTexture.height),
                    appTexture,
                    tk2dBaseSprite.Anchor.MiddleCenter);

            // Grid slot from the index. With 5 columns, app 7 sits in row 1, column 2. Its x is
            // 2/5 of the area width plus half its own width. Its y is half an image height below
            // the top, then one image height plus 0.1 lower for each row.
            int row = i / _columsForApps;
            int column = i - _columsForApps * row;
            float positionX = (drawAppAreaWidth / _columsForApps) * column + 
                appTexture.width * gameObjectSizeRelation / 2.0f;
            float positionY = -1 * appTexture.height * gameObjectSizeRelation / 2.0f - row * appTexture.height * gameObjectSizeRelation - row * 0.1f;

            appButton.transform.localPosition = new Vector3(positionX, positionY, 0.0f);
        }
        
        // Integer division runs before the float conversion, so 7 apps over 5 columns gives (6 /
        // 5) + 1 = 2 rows. Row height uses only the first app's image height plus the 0.1 gap, so
        // it assumes every image is equally tall.
        float rowsOfApplications = (((_forParentsData.apps.Count - 1) / _columsForApps) + 1);
        float appButtonHeight = (UInt16)ForParentsHelper.DivideDimensionedPngToComponents(Convert.FromBase64String(_forParentsData.apps[0].image))["height"] * gameObjectSizeRelation + 0.1f;
        diffrence = rowsOfApplications * appButtonHeight + 0.1f;
        OffsetObjects(diffrence, gameObjectSizeRelation);
    }
    
    // move necessary objects if data in list so huge
    private void OffsetObjects(float offset, float unit)
    {
        // scrollable area
        tk2dUIScrollableArea scrollableArea = GameObject.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        // Lengthens the scroll content, then moves the blocks below the grid down by the same
        // offset so they stay clear of it.
        scrollableArea.ContentLength += offset;
        
        // offset objects
        List<GameObject> offsetObjects = new List<GameObject>();
        offsetObjects.Add(GameObject.Find("Under Games Block"));
        offsetObjects.Add(GameObject.Find("Border/Bottom"));
        offsetObjects.Add(GameObject.Find("Border/BottomLeft"));
        offsetObjects.Add(GameObject.Find("Border/BottomRight"));
        offsetObjects.Add(GameObject.Find("Border/Left"));
        offsetObjects.Add(GameObject.Find("Border/Right"));
        offsetObjects.Add(GameObject.Find("ContentArea/Background"));
        
        Vector3 newPosition = new Vector3();
        foreach(GameObject gameObject in offsetObjects)
        {
            newPosition = gameObject.transform.localPosition;
            gameObject.transform.localPosition = new Vector3(newPosition.x, newPosition.y - offset, newPosition.z);
        }
        
        // offset borders
        List<tk2dTiledSprite> offsetTiledSprites = new List<tk2dTiledSprite>();
        offsetTiledSprites.Add(GameObject.Find("Border/Left").GetComponent<tk2dTiledSprite>());
        offsetTiledSprites.Add(GameObject.Find("Border/Right").GetComponent<tk2dTiledSprite>());
        offsetTiledSprites.Add(GameObject.Find("ContentArea/Background").GetComponent<tk2dTiledSprite>());
        
        foreach(tk2dTiledSprite sprtiteObject in offsetTiledSprites)
        {
            // Dividing by the pixel scale turns the world-space offset back into image pixels, the
            // scale used here for the tiled sizes.
            sprtiteObject.dimensions = new Vector2(sprtiteObject.dimensions.x, sprtiteObject.dimensions.y + (offset / unit));
        }
    }
    
    // get application URL depending on working store.
    // always return link for playmarket if nothing was found
    void GetUrlToApp(int index, ref string url)
    {
        
        // Amazon and Samsung links under 10 characters fall back to the Play link, and other
        // stores return their own link unchanged. An unknown store logs an error and leaves url as
        // the caller passed it.
        string defaultUrl = _forParentsData.apps[index].playMarket;
        
        switch (ForParentsHelper.Instance.Store)
        {
            case StoreType.iOS:
                url = _forParentsData.apps[index].appStore;
                break;
                
            case StoreType.Google:
                url = _forParentsData.apps[index].playMarket;
                break;
                
            case StoreType.Amazon:
                url = _forParentsData.apps[index].amazon;
                if (url.Length < 10)
                {
                    url = defaultUrl;
                }
                break;
                
            case StoreType.Samsung:
                url = _forParentsData.apps[index].samsung;
                if (url.Length < 10)
                {
                    url = defaultUrl;
                }
                break;

            case StoreType.WindowsPhone:
                url = _forParentsData.apps[index].windowsphone;
                break;

            case StoreType.Windows8:
                url = _forParentsData.apps[index].windows8;
                break;

            default:
                Debug.LogError("UNCORRECT STORE!!!");
                break;
        }
    }
}
