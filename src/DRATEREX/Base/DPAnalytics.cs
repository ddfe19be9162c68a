using System.Collections.Generic;
using FlurrySDK;
using LocalyticsSDK;

namespace DRATEREX.Base
{
    /// <summary>
    /// The SDK's analytics: events go to Flurry and Localytics.
    /// </summary>
    public static class DPAnalytics
    {
        public static void LogEventFlurry(string eventName, Dictionary<string, string> parameters)
        {
            Flurry.LogEvent(eventName, parameters);
        }

        public static void LogEventLocalytics(string eventName, Dictionary<string, string> parameters)
        {
            Localytics.LogEvent(eventName, parameters);
        }
    }
}
