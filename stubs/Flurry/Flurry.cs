// Stand-in for the Flurry analytics SDK: nothing is recorded or sent.
using System.Collections.Generic;

namespace FlurrySDK
{
    public static class Flurry
    {
        public static void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
        }
    }
}
