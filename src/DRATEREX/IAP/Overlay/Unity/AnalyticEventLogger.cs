/*
 * Forwards the overlay's analytics events, a name with string parameters, to DPAnalytics: LogEvent
 * through its LogEventFlurry call and LogEventLocalytics through its same-named call.
 */
using System.Collections.Generic;
using DRATEREX.Base;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class AnalyticEventLogger : IAnalyticEventLogger
    {
        public void LogEvent(string name, Dictionary<string, string> parameters)
        {
            DPAnalytics.LogEventFlurry(name, parameters);
        }

        public void LogEventLocalytics(string name, Dictionary<string, string> parameters)
        {
            DPAnalytics.LogEventLocalytics(name, parameters);
        }
    }
}
