/*
 * Forwards analytics events to every registered IEventTracker, starting with one
 * AppMetricaTracker. Each of the four logging calls loops over the list and passes its arguments
 * through unchanged. An empty list only writes an error to the Unity log.
 */
using AssetsCore;
using System.Collections.Generic;
using UnityEngine;

namespace AssetsCore
{
	public static class EventTracker
	{
		/// <summary>
		/// Add appends without checking for duplicates, so a tracker added twice receives each
		/// event twice.
		/// </summary>
		private static List<IEventTracker> impl = new List<IEventTracker> { new AppMetricaTracker() };

		public static void Log (string eventName)
		{
			if (impl.Count > 0) {
				foreach (IEventTracker n in impl)
					n.Log (eventName);
			} else
				Debug.LogError ("EventTracker implementation not found");
		}

		public static void Log (string eventName, string[] keyVals, bool timed = false)
		{
			if (impl.Count > 0) {
				foreach (IEventTracker n in impl)
					n.Log (eventName, keyVals, timed);
				
			} else
				Debug.LogError ("EventTracker implementation not found");
		}

		public static void LogTimed(string eventName)
		{
			if (impl.Count > 0) {
				foreach (IEventTracker n in impl)
					n.LogTimed (eventName);
				
			} else
				Debug.LogError ("EventTracker implementation not found");
		}

		public static void EndTimed(string eventName)
			{
			if (impl.Count > 0) {
				foreach (IEventTracker n in impl)
					n.EndTimed(eventName);
				
			} else
				Debug.LogError ("EventTracker implementation not found");
		}
		internal static void Add(IEventTracker n ) 
		{
			impl.Add(n);
		}
	}
}
