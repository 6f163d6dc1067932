/*
 * Places a back button in the upper-left corner of the main camera's view on the first Update and
 * drives it from EasyTouch events. A touch start on the button plays a fade-out, the next touch up
 * fades it back in, and a simple tap on it loads the configured scene. The handlers share the
 * picked flag, so a touch up that follows a press elsewhere plays no fade-in.
 */
using UnityEngine;

public class BackButton : MonoBehaviour
{
    [SerializeField] private GameObject _backButton;

    [SerializeField] private Animation _backButtonAnimation;

    [SerializeField] private bool _isGuessTheDress;

    [SerializeField] private bool _invertZPosition;


    private bool _isPlaced;
    private bool _isButtonPicked;

	[SerializeField] private string _sceneName = "MainMenu";

	[SerializeField] private bool _backToMainScene = true;

    [SerializeField] private float _offsetDivider = 2f;

    [SerializeField] private int _backButtonCameraDiff = 1;

	private void OnEnable()
	{
		// When this is set, every enable overwrites the serialized scene name with SceneManager's
		// main scene name, so the inspector value is not used.
		if (_backToMainScene)
		{
			_sceneName = SceneManager.Instanse.MainSceneName;
		}

        EasyTouch.On_TouchStart += ButtonPushed;
        EasyTouch.On_TouchUp += ButtonRelease;
        EasyTouch.On_SimpleTap += SwitchScenes;
    }

	private void OnDisable()
	{
        EasyTouch.On_TouchStart -= ButtonPushed;
        EasyTouch.On_TouchUp -= ButtonRelease;
        EasyTouch.On_SimpleTap -= SwitchScenes;
    }

	/// <summary>
	/// This repeats the OnDisable unsubscription; removing a delegate that is no longer attached
	/// leaves a C# event unchanged.
	/// </summary>
	private void OnDestroy()
	{
        EasyTouch.On_TouchStart -= ButtonPushed;
        EasyTouch.On_TouchUp -= ButtonRelease;
        EasyTouch.On_SimpleTap -= SwitchScenes;
	}

	private void ButtonPushed(Gesture gesture)
	{
        if (gesture.pickObject == _backButton)
		{
			_backButtonAnimation.Play("BackButtonFadeOut");
            _isButtonPicked = true;
		}	
	}

	private void ButtonRelease(Gesture gesture)
	{
		// Only the release of a press on the button fades it back in.
		if (_isButtonPicked)
		{
			_isButtonPicked = false;
			_backButtonAnimation.Play("BackButtonFadeIn");
		}
    }

	private void SwitchScenes(Gesture gesture)
	{
        if (gesture.pickObject == _backButton)
		{
			_backButtonAnimation.Play("BackButtonFadeOut");

			// When _isGuessTheDress is set, the scene loads through LevelLoadFade with a
			// 0.3-second black fade; otherwise it loads through SceneManager.LoadLevel.
			if (_isGuessTheDress)
			{
				LevelLoadFade.FadeAndLoadLevel(_sceneName, Color.black, 0.3f);
			}
			else
			{
				SceneManager.Instanse.LoadLevel(_sceneName, true);
			}

		}
	}

    private void Update()
    {
        // Placement runs only once, and _isPlaced keeps later frames from moving the button again.
        if (!_isPlaced)
        {
            // The button sits in front of the near clip plane: for example, a near plane of 0.3
            // and a diff of 1 give z = 1.3.
            float z = Camera.main.nearClipPlane + _backButtonCameraDiff;
            float offsetX = _backButton.GetComponent<Renderer>().bounds.size.x / _offsetDivider;

            //put button to upper left corner
            _backButton.transform.position =
                Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, z));

            // The corner point becomes the button's center, so the button is shifted right and
            // down by the same offset, derived from its width. A width of 1 with a divider of 2
            // moves it 0.5 each way.
            _backButton.transform.localPosition = new Vector3(_backButton.transform.localPosition.x + offsetX, _backButton.transform.localPosition.y - offsetX, z);

            _isPlaced = true;
        }
    }
}
