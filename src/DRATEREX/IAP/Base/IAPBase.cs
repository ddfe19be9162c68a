using System;
using System.Collections.Generic;
using System.Linq;
using DRATEREX.Deploy.Platforms;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// IAP system, houses the orchestration for several actions related to using Purchasing systems.
    /// From setting these systems up, managing storage, making purchases and restoring them.
    /// </summary>
    /// <description>
    /// This class is meant to be backend agnostic. The class handles registering to corresponding
    /// vendor integrations.
    /// </description>
    public class IAPBase
    {
        private SetupAction _setupAction;
        private readonly StorageAction _storageAction;
        private PurchaseAction _purchaseAction;
        private RestoreAction _restoreAction;
        private IAPItemDatabase _cachedItemDatabase;
        private IAPItemDatabase _synchronizedItemDatabase;
        private IStore _selectedStore;

        public IAPBase()
        {
            _storageAction = new StorageAction(new StorageIO());
        }

        /// <summary>
        /// Callback that happens on successful setup your IAP system.
        /// This lets you to know when you can starting using it.
        /// </summary>
        public event Action<List<IAPVendorData>> OnSetupWasSuccessful;

        /// <summary>
        /// Callback that happens on failed setup on your IAP system.
        /// This lets you know if your IAP system is disabled as a result.
        /// </summary>
        public event Action<InitializeIAPBaseError> OnSetupWasUnsuccessful;

        /// <summary>
        /// Callback for when restoring fails.
        /// </summary>
        public event Action OnRestoreFailed;

        /// <summary>
        /// Callback for when the purchase succeeds.
        /// </summary>
        public event Action<IAPVendorData> OnPurchaseSucceed;

        /// <summary>
        /// Callback for when purchase fails.
        /// </summary>
        public event Action<IAPVendorData, IAPBasePurchaseError> OnPurchaseFailed;

        /// <summary>
        /// Get an up-to-date list of IAP items.
        /// </summary>
        /// <returns>The most updated item data.</returns>
        public List<IAPVendorData> GetMostUpdatedItemData()
        {
            // Lookup order: the store-synchronized database, then the in-memory cache, then the
            // disk cache, which is loaded once and kept. With none of these, the result is empty.
            // The list is a copy, but its items are the database's own objects.
            var items = new List<IAPVendorData>();
            if (_synchronizedItemDatabase != null)
            {
                items = _synchronizedItemDatabase.GetItems();
            }
            else if (_cachedItemDatabase != null)
            {
                items = _cachedItemDatabase.GetItems();
            }
            else if (_cachedItemDatabase == null && _storageAction.HasCache())
            {
                _cachedItemDatabase = _storageAction.LoadFromDisk();
                if (_cachedItemDatabase != null)
                {
                    items = _cachedItemDatabase.GetItems();
                }
            }

            return items;
        }

        /// <summary>
        /// Sets up the system based on your vendored store.
        /// If successful, the system will be active.
        /// </summary>
        /// <param name="platform">
        /// Store Setting which consists of:
        /// Running platform. Selects the appropriate store,
        /// Along with which item database should be queried from.
        /// </param>
        /// <param name="itemDatabase">Item database.</param>
        public void Setup(IPlatform platform, IAPItemDatabase itemDatabase)
        {
            // A fresh SetupAction per call lets a retry go through after a failed setup.
            _setupAction = new SetupAction(platform, itemDatabase);
            _setupAction.OnFailed += OnSetupFailed;
            _setupAction.OnSucceeded += OnSetupSucceeded;

            _setupAction.Setup();
        }

        private void OnSetupFailed(InitializeIAPBaseError initializeError)
        {
            _setupAction.OnFailed -= OnSetupFailed;
            _setupAction.OnSucceeded -= OnSetupSucceeded;
            OnSetupWasUnsuccessful?.Invoke(initializeError);
        }

        private void OnSetupSucceeded(IStore selectedStore)
        {
            _setupAction.OnFailed -= OnSetupFailed;
            _setupAction.OnSucceeded -= OnSetupSucceeded;
            // Order matters: the synchronized database must exist before it is saved and before
            // the purchase action is built on it.
            _selectedStore = selectedStore;
            SynchronizeWithCacheData();
            _storageAction.StoreToDisk(_synchronizedItemDatabase);
            SetupPurchaseAction();
            SetupRestoreAction();
            OnSetupWasSuccessful?.Invoke(_synchronizedItemDatabase.GetItems());
        }

        /// <summary>
        /// Cross checks cached item database with synchronized item data from store.
        /// </summary>
        private void SynchronizeWithCacheData()
        {
            var prototype = _selectedStore.GetProducts();
            // Reads the cached data, because _synchronizedItemDatabase is not yet assigned during
            // setup.
            var cachedItemData = GetMostUpdatedItemData();

            var dbPrototype = new List<IAPVendorData>();
            // The store's product list is the base. Each product takes its bought flag from a
            // cached entry with the same ID, and cached IDs the store no longer lists are dropped.
            // Example: store A, B and cache A bought, C bought give A (bought if non-consumable)
            // and B.
            foreach (var prototypeItemData in prototype)
            {
                foreach (var cachedItemData1 in cachedItemData)
                {
                    if (cachedItemData1.ID != prototypeItemData.ID)
                    {
                        continue;
                    }
                    prototypeItemData.SetItemBought(cachedItemData1.IsBought);
                }
                dbPrototype.Add(prototypeItemData);
            }

            //This should be just insert data, since the system can be only setup once.
            _synchronizedItemDatabase = new IAPItemDatabase();
            foreach (var itemData in dbPrototype)
            {
                // AddItem skips repeated IDs, so only the first store product with a given ID is
                // kept.
                _synchronizedItemDatabase.AddItem(itemData);
            }
        }

        #region Purchase

        private void SetupPurchaseAction()
        {
            _purchaseAction = new PurchaseAction(_selectedStore, _synchronizedItemDatabase);
            _purchaseAction.OnFailed += OnPurchasingFailed;
            _purchaseAction.OnSucceeded += OnPurchasingSucceeded;
        }

        /// <summary>
        /// Public interface for making a particular purchase.
        /// </summary>
        /// <returns>Error signalling if purchase is unavailable</returns>
        public IAPBasePurchaseError Purchase(string itemID)
        {
            // Valid only after setup succeeded. Before that, _purchaseAction is null and this
            // throws a NullReferenceException.
            return _purchaseAction.Purchase(itemID);
        }

        /// <summary>
        /// Callback for a failed purchase
        /// </summary>
        /// <param name="itemData">The ID of the item which failed purchase.</param>
        /// <param name="purchaseError">Error signals if reason for failed purchase</param>
        private void OnPurchasingFailed(IAPVendorData itemData, IAPBasePurchaseError purchaseError)
        {
            OnPurchaseFailed?.Invoke(itemData, purchaseError);
        }

        /// <summary>
        /// Callback for when a purchase has succeeded.
        /// </summary>
        /// <param name="itemData">Item that was purchased.</param>
        private void OnPurchasingSucceeded(IAPVendorData itemData)
        {
            // PurchaseAction sets the bought flag before raising success, so this save already
            // includes the new purchase.
            _storageAction.StoreToDisk(_synchronizedItemDatabase);
            OnPurchaseSucceed?.Invoke(itemData);
        }

        #endregion

        #region Restore

        private void SetupRestoreAction()
        {
            _restoreAction = new RestoreAction(_selectedStore);
            _restoreAction.OnFailed += OnRestoringFailed;
            _restoreAction.OnSucceeded += OnRestoringSucceeded;
        }

        /// <summary>
        /// Public interface to restore previous purchases.
        /// </summary>
        public void Restore()
        {
            // Valid only after setup succeeded. Before that, _restoreAction is null and this
            // throws.
            _restoreAction.Restore();
        }

        /// <summary>
        /// Callback for failed restore.
        /// </summary>
        /// <param name="restoreError">Error indicating reason for failed restoration.</param>
        private void OnRestoringFailed(RestoreIAPBaseError restoreError)
        {
            IAPBaseLogger.Log("Restoring of item failed: " + restoreError);
            OnRestoreFailed?.Invoke();
        }

        /// <summary>
        /// Callback for successful restore.
        /// </summary>
        /// <param name="boughtItems">Items that were successfully restored from a previous purchase.</param>
        private static void OnRestoringSucceeded(List<IAPVendorData> boughtItems)
        {
            // The restored list is only logged here. No flag changes and nothing is saved.
            IAPBaseLogger.Log("Restoring of item succeeded");
        }

        #endregion

        #region Utils

        /// <summary>
        /// Returns if item has been already bought.
        /// </summary>
        /// <returns><c>true</c> if the item has already be bought, <c>false</c> otherwise.</returns>
        /// <param name="itemID">Item ID.</param>
        public bool IsPurchased(string itemID)
        {
            var isPurchased = false;
            // An unknown ID is logged and reported as false, the same as not bought.
            var itemdata = GetMostUpdatedItemData().FirstOrDefault(x => x.ID == itemID);
            if (itemdata != null)
            {
                isPurchased = itemdata.IsBought;
            }
            else
            {
                IAPBaseLogger.Log("The item " + itemID + " does not seem to be an existing item.");
            }

            return isPurchased;
        }
        #endregion
    }
}
