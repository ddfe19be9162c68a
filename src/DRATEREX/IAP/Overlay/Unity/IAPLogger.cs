/*
 * Logs IAP overlay messages through DPLogger, prefixed by a light-blue rich-text tag, and reports
 * itself as always enabled.
 */
using JetBrains.Annotations;

namespace DRATEREX.IAP.Overlay.Unity
{
    [UsedImplicitly]
    public class IAPLogger : ILogger
    {
        private static readonly string LogTag = "<color=lightblue>" + typeof(IAPLogger).Name + "</color>";

        public bool Enabled { get { return true; } }

        /// <summary>
        /// Toggle changes nothing. It only logs that the switch has no effect.
        /// </summary>
        public void Toggle(bool enabled)
        {
            this.Log(typeof(IAPLogger).Name + " is always enabled and depends on if test mode is activated or not in DPBase.");
        }

        public void Log(string logMessage)
        {
            DPLogger.Log(LogTag + " : " + logMessage);
        }
    }
}
