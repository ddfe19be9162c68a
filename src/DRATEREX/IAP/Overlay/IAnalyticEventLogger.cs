/*
 * Logs named events with string parameters, with a separate method for Localytics.
 */
using System.Collections.Generic;

namespace DRATEREX.IAP.Overlay
{
	public interface IAnalyticEventLogger
	{
		void LogEvent(string name, Dictionary<string, string> parameters);

		void LogEventLocalytics(string name, Dictionary<string, string> parameters);
	}
}
