namespace AssetsCore
{
	/// <summary>
	/// An analytics service that EventTracker hands every event to.
	/// </summary>
	public interface IEventTracker
	{
		void Log(string eventName);
		void Log(string eventName, string[] keyVals, bool timed);
		void LogTimed(string eventName);
		void EndTimed(string eventName);
	}
}
