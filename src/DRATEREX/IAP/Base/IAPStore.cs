using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// A platform's store, reached through Unity IAP. Setup takes the items sold as the store's
    /// products; the products the store holds as owned come back as purchases, once set up or on a
    /// restore; purchases and restores are the store's answers.
    /// </summary>
    public abstract class IAPStore : IStore
    {
        private List<IAPVendorData> _products = new List<IAPVendorData>();

        public event Action OnSetupSucceeded;
        public event Action<List<IAPVendorData>> OnRestoringSucceeded;
        public event Action<RestoreIAPBaseError> OnRestoringFailed;
        public event Action<InitializeIAPBaseError> OnSetupFailed;
        public event Action<IAPVendorData> OnPurchasingSucceeded;
        public event Action<IAPVendorData, IAPBasePurchaseError> OnPurchasingFailed;

        /// <summary>
        /// Whether the platform's store lets the user restore purchases by hand.
        /// </summary>
        protected virtual bool CanRestore
        {
            get { return false; }
        }

        public void Setup(List<IAPVendorData> itemsSold)
        {
            if (itemsSold.Count == 0)
            {
                OnSetupFailed?.Invoke(InitializeIAPBaseError.NoIAPItems);
                return;
            }

            _products = itemsSold;
            OnSetupSucceeded?.Invoke();
            if (!CanRestore)
            {
                // A store that restores by itself hands each owned product back as a purchase.
                GetBoughtProducts().ForEach(product => OnPurchasingSucceeded?.Invoke(product));
            }
        }

        public List<IAPVendorData> GetProducts()
        {
            return _products;
        }

        public List<IAPVendorData> GetBoughtProducts()
        {
            return _products.FindAll(product => StoreService.IsOwned(product.ID));
        }

        public bool CanPurchase(IAPVendorData itemData)
        {
            return _products.Contains(itemData);
        }

        public void Purchase(IAPVendorData itemData)
        {
            StoreService.Purchase(itemData.ID, failure =>
            {
                if (failure == null)
                {
                    OnPurchasingSucceeded?.Invoke(itemData);
                }
                else
                {
                    OnPurchasingFailed?.Invoke(itemData, failure == PurchaseFailureReason.DuplicateTransaction
                        ? IAPBasePurchaseError.DuplicateTransaction
                        : IAPBasePurchaseError.PaymentDeclined);
                }
            });
        }

        public void RestorePurchases()
        {
            if (CanRestore)
            {
                // A restored product comes back as a purchase, as the store answers a restore.
                GetBoughtProducts().ForEach(product => OnPurchasingSucceeded?.Invoke(product));
                OnRestoringSucceeded?.Invoke(GetBoughtProducts());
            }
            else
            {
                OnRestoringFailed?.Invoke(RestoreIAPBaseError.NotImplemented);
            }
        }
    }
}
