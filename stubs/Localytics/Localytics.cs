// Stand-in for the Localytics analytics SDK: nothing is recorded or sent.
using System.Collections.Generic;

namespace LocalyticsSDK
{
    public static class Localytics
    {
        public static void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
        }
    }
}
