using System;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Default encrypt data client. </summary>
    /// <description>
    /// This is just a sample, that should be extended to leverage other encryption methods if needed.
    /// This is used as the caching mechanism for the IAP System.
    /// </description>
    public class DefaultEncryptDataClient : IEncryptDataClient
    {
        /// <summary>
        /// Every member logs and then throws NotImplementedException, so any use of this client
        /// fails on its first call.
        /// </summary>
        public DefaultEncryptDataClient() { }

        public void SetString(string key, string value)
        {
            IAPBaseLogger.Log("You should replace this dummy client with yours");
            throw new NotImplementedException();
        }

        public string GetString(string key, string defaultValue = "")
        {
            IAPBaseLogger.Log("You should replace this dummy client with yours");
            throw new NotImplementedException();
        }

        public bool HasKey(string key)
        {
            IAPBaseLogger.Log("You should replace this dummy client with yours");
            throw new NotImplementedException();
        }

        public void DeleteKey(string key)
        {
            IAPBaseLogger.Log("You should replace this dummy client with yours");
            throw new NotImplementedException();
        }
    }
}
