/*
 * Logger with an Enabled flag, a Toggle method and a Log method.
 */
namespace DRATEREX.IAP.Overlay
{
	public interface ILogger
	{
		bool Enabled
		{
			get;
		}

		void Toggle(bool enabled);

		void Log(string logMessage);
	}
}
