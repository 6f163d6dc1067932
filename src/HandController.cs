/// <summary>
/// Lazily created singleton holding one flag, IsCalled, which both helping-hand controllers read in
/// Start and which ends or skips the hand hint.
/// </summary>
public class HandController
{
    private static HandController _instance;
    private HandController()
    {

    }
    public static HandController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new HandController();
                return _instance;
            }
            else
            {
                return _instance;
            }
        }
        private set { }
    }
    public bool IsCalled;
}
