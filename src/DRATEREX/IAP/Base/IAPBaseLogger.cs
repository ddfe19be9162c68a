/*
 * Prefixes each message with an IAPBase tag before handing it to DPLogger.
 */
namespace DRATEREX.IAP.Base
{
    public static class IAPBaseLogger
    {
        public static void Log(string message)
        {
            DPLogger.Log("[IAPBase] " + message);
        }
    }
}
