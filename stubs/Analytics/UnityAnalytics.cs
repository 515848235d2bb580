// Stand-in for Unity Analytics: writes the start of the service and each custom event to the log.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
        public static void StartSDK(string appId)
        {
            Debug.Log("Analytics started: " + appId);
        }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = string.Join(", ", eventData.Select(pair => pair.Key + ": " + pair.Value));
            Debug.Log("Analytics event: " + customEventName + " {" + data + "}");
        }
    }
}
