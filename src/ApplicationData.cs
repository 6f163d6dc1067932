/// <summary>
/// Plain data record: an image string plus one string per store, all starting empty rather than
/// null.
/// </summary>
public class ApplicationData
{
	public string image = string.Empty;

	public string appStore = string.Empty;

	public string playMarket = string.Empty;

	public string samsung = string.Empty;

	public string amazon = string.Empty;

	public string windowsphone = string.Empty;

	public string windows8 = string.Empty;
}
