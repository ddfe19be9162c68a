using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Purchasing action.
    /// </summary>
    public class PurchaseAction
    {
        /// <summary>
        /// Subscribe to receive callbacks when a purchase succeeds.
        /// </summary>
        public event Action<IAPVendorData> OnSucceeded;

        /// <summary>
        /// Subscribe to receive callback when a purchase fails.
        /// </summary>
        public event Action<IAPVendorData, IAPBasePurchaseError> OnFailed;

        //Storing local copies of chosen store and item database
        private readonly IStore _selectedStore;
        private readonly IAPItemDatabase _itemDatabase;

        private bool _isPurchasingProduct;
        private string _itemBeingBought;

        /// <summary>
        /// Holds the store and database passed in, and subscribes to the store's purchase outcomes,
        /// so every result the store reports reaches this instance.
        /// </summary>
        public PurchaseAction(IStore selectedStore, IAPItemDatabase itemDatabase)
        {
            _selectedStore = selectedStore;
            _itemDatabase = itemDatabase;

            _selectedStore.OnPurchasingSucceeded += OnPurchaseSucceeded;
            _selectedStore.OnPurchasingFailed += OnPurchasingFailed;
        }

        /// <summary>
        /// Purchases item with a specific ID.
        /// </summary>
        /// <param name="itemID">Item ID.</param>
        /// <returns>The purchase error.</returns>
        public IAPBasePurchaseError Purchase(string itemID)
        {
            var vendorData = _itemDatabase.GetItemDataFromId(itemID);
            if (vendorData == null)
            {
                IAPBaseLogger.Log("Could not find an item data with the following item ID: " + itemID + ". Aborting.");
                return IAPBasePurchaseError.ItemUnavailable;
            }
            
            // Outside the editor only one purchase may be in flight at a time. In the editor this
            // check is skipped and overlapping purchases are allowed.
            if (_isPurchasingProduct && !Application.isEditor)
            {
                IAPBaseLogger.Log("You are already processing a purchase. Aborting this purchase.");
                return IAPBasePurchaseError.ExistingPurchasePending;
            }

            // SetItemBought only records non-consumables and subscriptions, so this check only
            // blocks re-buying those.
            if (_itemDatabase.IsItemPurchased(vendorData.ID))
            {
                IAPBaseLogger.Log("You have already bought this item. Aborting this purchase.");
                return IAPBasePurchaseError.DuplicateTransaction;
            }

            if (!_selectedStore.CanPurchase(vendorData))
            {
                IAPBaseLogger.Log("You cannot purchase " + vendorData.ItemName + " from the store. Aborting this purchase.");
                return IAPBasePurchaseError.IAPUnavailable;
            }

            // State is recorded before calling the store, so it is already set if the store
            // reports back before Purchase returns.
            _isPurchasingProduct = true;
            _itemBeingBought = itemID;
            _selectedStore.Purchase(vendorData);
            return IAPBasePurchaseError.None;
        }

        /// <summary>
        /// Callback for successful purchase of item with specified data type.
        /// </summary>
        /// <param name="itemData">Delegate-based on the event.</param>
        private void OnPurchaseSucceeded(IAPVendorData itemData)
        {
            IAPBaseLogger.Log("Purchase succeeded for " + itemData.ID);
            // The bought flag is set on the database's own instance, looked up by ID, not on the
            // object the store passed in.
            var boughtItemData = GetItemFromDatabase(itemData.ID);
            if (boughtItemData == null)
            {
                return;
            }

            //Setting 'item is bought', for purchases of this item in the future, at runtime
            boughtItemData.SetItemBought(true);
            IAPBaseLogger.Log(boughtItemData.ItemName + " has been purchased");

            //Flagging product purchase as completed
            _isPurchasingProduct = false;

            OnSucceeded?.Invoke(boughtItemData);
        }

        /// <summary>
        /// Callback for failed purchase of item with the specified data type.
        /// </summary>
        /// <param name="itemData">Item for which the purchase failed for.</param>
        /// <param name="purchaseError">Error.</param>
        private void OnPurchasingFailed(IAPVendorData itemData, IAPBasePurchaseError purchaseError)
        {
            IAPBaseLogger.Log("Purchasing failed for " + _selectedStore.GetType() + ". Error: " + purchaseError);

            //Edge-case where a user receives a purchase error, but actually the item is already owned,
            //in which case this is the same behaviour as the Success case.  
            if (purchaseError == IAPBasePurchaseError.DuplicateTransaction)
            {
                IAPBaseLogger.Log("This is a duplicate transaction, we will convert purchasing failure into a purchasing success");
                // Uses the ID saved when the purchase started. If that item is no longer in the
                // database, the duplicate falls through and is reported as a failure.
                var boughtItem = GetItemFromDatabase(_itemBeingBought);
                if (boughtItem != null)
                {
                    OnPurchaseSucceeded(boughtItem);
                    return;
                }
            }

            //Flagging product purchase as completed
            _isPurchasingProduct = false;

            OnFailed?.Invoke(itemData, purchaseError);
        }

        /// <summary>
        /// Gets the item from database.
        /// </summary>
        /// <returns>The item from database.</returns>
        /// <param name="id">Item ID.</param>
        private IAPVendorData GetItemFromDatabase(string id)
        {
            var itemData = _itemDatabase.GetItemDataFromId(id);
            if (itemData == null)
            {
                IAPBaseLogger.Log("Item does not exist. It may have been removed from the backend.");
            }
            return itemData;
        }
    }
}
