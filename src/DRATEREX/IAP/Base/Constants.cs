namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Constants.
    /// </summary>
    /// <description>
    /// Constants associated with IAP operation.
    /// </description>
    internal class Constants
    {

        /// <summary>
        /// The log prefix.
        /// </summary>
        internal const string LOG_PREFIX = "[ACTk] ";

       
    }
}
