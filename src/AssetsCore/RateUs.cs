using UnityEngine;

namespace AssetsCore {

/// <summary>
/// Asks to rate the game; a tap on the rate object opens the game's store page (the RateUrl
/// setting of the build configuration) and remembers that the game was rated.
/// </summary>
public class RateUs : AbstractView
{
    private const string        RatedKey = "RateUs.Rated";

    [SerializeField]
    private GameObject          _rateObject;

    public static bool          IsRated
    {
        get { return PlayerPrefs.GetInt(RatedKey, 0) == 1; }
    }

    protected override void     OnTap(Gesture gesture)
    {
        if (gesture.pickObject != null && gesture.pickObject == _rateObject) {
            Application.OpenURL(BuildSystem.BuildConfigUtil.Get("RateUrl"));
            PlayerPrefs.SetInt(RatedKey, 1);
            PlayerPrefs.Save();
            return;
        }
        base.OnTap(gesture);
    }
}

} // namespace AssetsCore
