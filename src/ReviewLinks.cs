/// <summary>
/// Plain data holder with one string per store, each defaulting to empty rather than null.
/// </summary>
public class ReviewLinks
{
	public string appStore = string.Empty;

	public string playMarket = string.Empty;

	public string samsung = string.Empty;

	public string amazon = string.Empty;

	public string windowsphone = string.Empty;

	public string windows8 = string.Empty;
}
