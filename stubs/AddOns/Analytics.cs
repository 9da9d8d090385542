// Stand-ins for Firebase Analytics and Unity Analytics: events are written to the stand-in
// engine's Debug log; nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventTutorialBegin = "tutorial_begin";
        public const string EventTutorialComplete = "tutorial_complete";

        public static void LogEvent(string name)
        {
            Debug.Log("event " + name);
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            Debug.Log(string.Format("event {0} {1}={2}", name, parameterName, parameterValue));
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log(string.Format("event {0} {1}", customEventName, string.Join(" ", eventData.Select(pair => pair.Key + "=" + pair.Value))));
            // Always Ok here, where Unity Analytics can also report results such as NotInitialized
            // or AnalyticsDisabled.
            return AnalyticsResult.Ok;
        }
    }
}
