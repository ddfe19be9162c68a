using System;
using System.Collections.Generic;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Restore action.
    /// </summary>
    public class RestoreAction
    {
        /// <summary>
        /// Callback for successful restore.
        /// </summary>
        public Action<List<IAPVendorData>> OnSucceeded;

        /// <summary>
        /// Callback for failed restore.
        /// </summary>
        public Action<RestoreIAPBaseError> OnFailed;
        
        //Store for handling restore
        private readonly IStore _selectedStore;

        /// <summary>
        /// OnSucceeded and OnFailed are public delegate fields, not events. Assigning with =
        /// replaces every earlier handler, and outside code can invoke them.
        /// </summary>
        public RestoreAction(IStore selectedStore)
        {
            _selectedStore = selectedStore;
            _selectedStore.OnRestoringFailed += OnRestoringFailed;
            _selectedStore.OnRestoringSucceeded += OnRestoringSucceeded;
        }

        /// <summary>
        /// Public interface to initiate restore.
        /// </summary>
        public void Restore()
        {
            _selectedStore.RestorePurchases();
        }

        private void OnRestoringFailed(RestoreIAPBaseError restoreError)
        {
            OnFailed?.Invoke(restoreError);
        }

        private void OnRestoringSucceeded(List<IAPVendorData> boughtItems)
        {
            // The store's list is passed on as given. Nothing is written to an item database here.
            IAPBaseLogger.Log("Successfully fetched " + boughtItems.Count + " items.");
            OnSucceeded?.Invoke(boughtItems);
        }
        
    }
}
