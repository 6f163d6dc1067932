/*
 * Sends analytics events to AppMetrica, with optional key-value parameters and a simple timer.
 * LogTimed stores a start time in a static dictionary that all instances share. EndTimed removes
 * that entry and reports the elapsed milliseconds as a timeout parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AssetsCore
{
    class AppMetricaTracker : IEventTracker
    {
        public static Dictionary<string, long> times = new Dictionary<string, long>();

        public void Log(string eventName)
        {
            AppMetrica.Instance.ReportEvent(eventName);
        }

        public void Log(string eventName, string[] keyVals, bool timed)
        {
            Hashtable tokens = new Hashtable();

            // Entries are read two at a time, so for {"a","1","b"} only a=1 is sent and the
            // trailing key is dropped.
            for (int i = 0; i < keyVals.Length; i++)
            {
                if (i + 1 == keyVals.Length)
                    break;

                tokens.Add(keyVals[i++], keyVals[i]);
            }
              
            AppMetrica.Instance.ReportEvent(eventName, tokens);
        }

        public void LogTimed(string eventName)
        {
            // Dictionary.Add throws if the same event is started twice before EndTimed runs.
            times.Add(eventName, DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
        }

        public void EndTimed(string eventName)
        {
            long time;

            if (times.TryGetValue(eventName, out time))
            {
                times.Remove(eventName);
                Hashtable tokens = new Hashtable();
                tokens.Add("timeout", (int)(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - time));
                AppMetrica.Instance.ReportEvent(eventName, tokens);
            }        
        }
    }
}
