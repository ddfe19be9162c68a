using DRATEREX.Deploy.Platforms;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Storage action.
    /// </summary>
    public class StorageAction
    {        
        #region privates
        private readonly StorageIO _storageIO;
        private bool _dataUpdated;
        #endregion

        #region public API

        public StorageAction(StorageIO storage)
        {
            // Runs DataUpdater.UpdateData once for each new StorageAction, before any load or save
            // through it. It cannot use _storageIO, which is still unset at this point.
            EnsureCachedDataUpdated();
            _storageIO = storage;
        }

        /// <summary>
        /// Check if items we have in cache db can be updated with new values from our sets of saved product ids somewhere
        /// </summary>
        private void EnsureCachedDataUpdated()
        {
            if (_dataUpdated) return;
            DataUpdater.UpdateData();
            _dataUpdated = true;
        }

        /// <summary>
        /// Loads the item database from disk.
        /// </summary>
        /// <returns>The item database.</returns>
        public IAPItemDatabase LoadFromDisk()
        {
            return _storageIO.Load();
        }

        /// <summary>
        /// Determines if we have cached data from previous runs.
        /// </summary>
        /// <returns><c>true</c> if cache otherwise, <c>false</c>.</returns>
        public bool HasCache()
        {
            return _storageIO.HasCache();
        }

        /// <summary>
        /// Stores the item database to disk.
        /// </summary>
        /// <param name="itemDatase">Item datase.</param>
        public void StoreToDisk(IAPItemDatabase itemDatase)
        {
            // Writes the whole database each time, not just the items that changed.
            _storageIO.Save(itemDatase);
        }
        #endregion
    }
}
