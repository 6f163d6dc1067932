// Stand-in for Unity Ads (an ad service: plain stand-in). Ready once initialized; each ad shown is recorded and logged.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static string AppId { get; private set; }
		public static bool isInitialized { get; private set; }
		/// <summary>How many ads were shown.</summary>
		public static int Shown { get; private set; }

		public static void Initialize(string appId)
		{
			AppId = appId;
			isInitialized = true;
		}

		public static void Initialize(string appId, bool testMode)
		{
			Initialize(appId);
		}

		public static bool IsReady()
		{
			return isInitialized;
		}

		public static void Show()
		{
			Shown++;
			Debug.Log("Unity Ads: ad shown");
		}

		/// <summary>Forgets the initialization and the ads shown, as a new run of the player would.</summary>
		public static void Reset()
		{
			AppId = null;
			isInitialized = false;
			Shown = 0;
		}
	}
}
