using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A star score display driven by SceneMessenger messages. Increment and decrement messages move
/// the target count _starsToShow. Update walks _starsShown toward that target one star at a time by
/// playing fade animations and sounds. When every star is shown, the score locks and, optionally, a
/// finish message is sent after a delay. FinishAchieved hides the game UI, shows the popup, plays
/// the fanfare, adds particles on a full score and broadcasts FINISH_SCENE_MESSAGE.
/// </summary>
public class ScoreController : MonoBehaviour {

	[SerializeField] private int _overallStars;
	[SerializeField] private string _incrementScoreMessage = "IncrementScore";
	[SerializeField] private string _decrementScoreMessage = "DecrementScore";
	[SerializeField] private string _finishAchievedMessage = "FinishAchieved";
    [SerializeField] private bool _hideStarsAtFinish = true;
    [SerializeField] private bool _finishAchievement = true;
	public GameObject[] _objectsForDisableWhenFinish;
	[SerializeField] private GameObject _starPrefab;
	[SerializeField] private GameObject _popupPrefab;
	[SerializeField] private GameObject _starsEndingPrefab;
	[SerializeField] private float _starsEndingZPos = 0.5f;
	[SerializeField] private AudioClip _starWinSound;
	[SerializeField] private AudioClip _starLoseSound;
	[SerializeField] private AudioClip _fanFar;
	
	[SerializeField] private GameObject _backButton;
    [SerializeField] private GameObject _popUp;
	[SerializeField] private float _ofsetFromBounds = 0.057f;
	[SerializeField] private float _additionalOffsetForLeftBound = 0.05f;
	[SerializeField] private float _starsOffset = 0.08f;
    [SerializeField] private bool _archiveFinishWhenAllStarsCollected = false;
    [SerializeField] private bool _centerAlign = false;

	private GameObject _popupWindow;
	
	private GameObject _starAudioSourceObject = null;
	private AudioSource _starAudioSource = null;
	
	private GameObject _starsEnding;
	
	private List<GameObject> _stars = new List<GameObject>();
	private bool _starsIsPlacing = false;
	private bool _endAnimationPlayed = false;

	/// <summary>
	/// Stars currently faded in, and the target. Update changes the shown count by at most one star
	/// per frame.
	/// </summary>
	private int _starsShown = 0;
	private int _starsToShow = 0;

	private Vector2 _starBounds;
	private float _offsetForLeftBound = 0;

	[SerializeField] private float _finalScreenTimeDelay;

    public static readonly string FINISH_SCENE_MESSAGE = "FINISH_SCENE";

    public int OverallStars
    {
        get { return _overallStars; }
    }

    public int StarsToShow
    {
        get { return _starsToShow; }
    }

    void OnEnable()
    {
		SceneMessenger.Instance.Subscribe(_incrementScoreMessage, IncrementScore);
		SceneMessenger.Instance.Subscribe(_decrementScoreMessage, DecrementScore);
		// The method group binds to the private FinishAchieved(SceneMessage) overload, which
		// matches the delegate.
		SceneMessenger.Instance.Subscribe(_finishAchievedMessage, FinishAchieved);
    }

    void OnDisable()
    {
        // Removes all three subscriptions at once, because each has this component as its target.
        SceneMessenger.Instance.Unsubscribe(this);
    }

    void OnDestroy()
    {
        SceneMessenger.Instance.Unsubscribe(this);
    }

	void Start () 
	{
		for (int i = 0; i < _overallStars; i++)
		{
			GameObject star = Instantiate(_starPrefab) as GameObject;
			_stars.Add(star);
			_stars[i].transform.parent = this.transform;
			// Update finds stars by these names as "StarN/AnimatedStar". The prefab needs that
			// child, and the names must be unique in the scene.
			_stars[i].name = "Star"+i;
		}

		if (_popupPrefab != null)
		{
			Vector3 popupWindowPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0.0f));

			_popupWindow = Instantiate(_popupPrefab) as GameObject;
			_popupWindow.transform.parent = Camera.main.transform;
			_popupWindow.transform.position = new Vector3(popupWindowPosition.x, popupWindowPosition.y, Camera.main.transform.position.z + 3.0f);
			
			_popupWindow.SetActive(false);
		}

		_starsEnding = Instantiate(_starsEndingPrefab) as GameObject;
		_starsEnding.transform.parent = this.transform;

		Vector3 starsEndingPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height, _starsEndingZPos));
		_starsEnding.transform.position = starsEndingPos;

		_starAudioSourceObject = new GameObject("StarSoundSource");
		_starAudioSourceObject.transform.parent = this.transform;
		_starAudioSourceObject.transform.localPosition = Vector3.zero;
		_starAudioSource = _starAudioSourceObject.AddComponent<AudioSource>();
		_starAudioSource.rolloffMode = AudioRolloffMode.Logarithmic;
		_starAudioSource.loop = false;
		_starAudioSource.playOnAwake = false;

		// Start needs _overallStars of at least 1, since the first star's renderer gives the size
		// used for every star.
		_starBounds = new Vector2(
			_stars[0].GetComponentInChildren<Renderer>().bounds.size.x,
			_stars[0].GetComponentInChildren<Renderer>().bounds.size.y);
		_offsetForLeftBound = _additionalOffsetForLeftBound;
		if (_centerAlign)
			_offsetForLeftBound = (Camera.main.aspect * Camera.main.orthographicSize) - ((_starBounds.x * _overallStars + _starsOffset * (_overallStars - 1)) / 2);
	}
	
	void Update ()
	{
		// Positions are set once, on the first Update, and never recomputed.
		if (!_starsIsPlacing)
		{
			Vector3 screenBorder = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
			
			for (int i = 1; i < _overallStars + 1; i++)
			{
				// The i-th star's centre is the left edge plus i widths minus half a width, plus
				// (i-1) gaps and the offsets. Example: width 1 and a left offset of 0.05 put star
				// 1 at edge + 0.5 - 0.057 + 0.05.
				_stars[i-1].transform.position = new Vector3(
					screenBorder.x + (_starBounds.x * i) - _ofsetFromBounds + _starsOffset * (i - 1) + _offsetForLeftBound - _starBounds.x / 2 ,
					screenBorder.y + _starBounds.y - _ofsetFromBounds, 
					Camera.main.transform.position.z + 1.0f);
			}
			_starsIsPlacing = true;
		}

		// Fades out the last shown star, index _starsShown-1. It is skipped once all stars are
		// shown, and it waits until that star's fade clips have stopped.
		if (_starsShown > _starsToShow && _starsShown < _overallStars)
		{
			tk2dSpriteAnimator starAnimator = GameObject.Find("Star" + (_starsShown - 1) + "/AnimatedStar").GetComponent<tk2dSpriteAnimator>();
			if (!starAnimator.IsPlaying("StarFadeIn") && !starAnimator.IsPlaying("StarFadeOut"))
			{
				starAnimator.Play("StarFadeOut");
				_starsShown--;

				// A clip already playing is not restarted, so quick changes do not cut it off.
				if (!_starAudioSource.isPlaying)
				{
					_starAudioSource.clip = _starLoseSound;
					_starAudioSource.Play();
				}
			}
		}

		// Once _starsShown reaches _overallStars, the end flag is set later in this same frame, so
		// this branch never looks up a star beyond the last one.
		if (_starsShown < _starsToShow && !_endAnimationPlayed)
		{
			tk2dSpriteAnimator starAnimator = GameObject.Find("Star" + _starsShown + "/AnimatedStar").GetComponent<tk2dSpriteAnimator>();
			if (!starAnimator.IsPlaying("StarFadeIn") && !starAnimator.IsPlaying("StarFadeOut"))
			{
                GameObject.Find("Star" + _starsShown + "/AnimatedStar").GetComponent<Animation>().Play();
				starAnimator.Play("StarFadeIn");
				_starsShown++;

				if (!_starAudioSource.isPlaying)
				{
					_starAudioSource.clip = _starWinSound;
					_starAudioSource.Play();
				}
			}
		}

		// Setting the flag also freezes _starsToShow, because IncrementScore and DecrementScore
		// check it.
		if (!_endAnimationPlayed && _starsShown == _overallStars)
		{
			_endAnimationPlayed = true;
            if (_archiveFinishWhenAllStarsCollected) 
            {
                // Invoke calls the method by name after _finalScreenTimeDelay seconds.
                Invoke("FinishAchievedMessage", _finalScreenTimeDelay);
            }
		}
	}

    void FinishAchievedMessage() 
    {
        SceneMessenger.Instance.Send(_finishAchievedMessage);
    }

    public void IncrementScore() 
    {
        IncrementScore(null);
    }

	public void IncrementScore (SceneMessage message) 
	{
		if (!_endAnimationPlayed)
			_starsToShow++;
	}
	
	public void DecrementScore (SceneMessage message) 
	{
		// Keeps the target from going below zero.
		if (!_endAnimationPlayed && _starsToShow > 0)
			_starsToShow--;
	}

    public void FinishAchieved() 
    {
        // Forces the finish even when _finishAchievement was turned off in the inspector. The
        // message path respects that setting.
        _finishAchievement = true;
        FinishAchieved(null);
    }

	private void FinishAchieved(SceneMessage message) 
	{
		if (!_finishAchievement)
            return;
        // Subscribers run synchronously inside this Send, before the UI changes below.
        SceneMessenger.Instance.Send(FINISH_SCENE_MESSAGE);
		if (_backButton != null) {
			_backButton.SetActive (false);
		}
        if (_popUp != null)
        {
            _popUp.SetActive(false);
        }
		if (_popupWindow != null)
			_popupWindow.SetActive(true);
			
		_endAnimationPlayed = true;
        if (_hideStarsAtFinish)
        {
            foreach (GameObject star in _stars)
                star.SetActive(false);
        }
		if (_objectsForDisableWhenFinish != null)
		{
			foreach (GameObject finishObject in _objectsForDisableWhenFinish)
    			if (finishObject != null)
					finishObject.SetActive(false);
		}

		// Stopping first replaces any star sound with the fanfare.
		_starAudioSource.Stop();
		_starAudioSource.clip = _fanFar;
		_starAudioSource.Play();
		
		// Compares the target count, not the shown count, so stars still fading in count toward a
		// full score.
		if (_overallStars == _starsToShow)
		{
			_starsEnding.GetComponent<ParticleSystem>().enableEmission = true;
			_starsEnding.GetComponent<ParticleSystem>().Play();
		}
	}
}
