using System;
using UnityEngine;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Brings the saved item database up to the current version. A database saved in another
    /// version can't be read as this one, so it is removed; the next setup saves it anew from the
    /// store's products.
    /// </summary>
    public static class DataUpdater
    {
        private const int CurrentVersion = 2;

        [Serializable]
        private class SavedVersion
        {
            public int _version;
        }

        public static void UpdateData()
        {
            StorageIO storage = new StorageIO();
            if (storage.HasCache() && JsonUtility.FromJson<SavedVersion>(storage.ReadText())._version != CurrentVersion)
            {
                IAPBaseLogger.Log("Removing the item database saved in another version.");
                storage.Delete();
            }
        }
    }
}
