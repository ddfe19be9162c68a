using System;
using System.Collections.Generic;
using DRATEREX.Deploy.Platforms;
using DRATEREX.Deploy.Platforms.Others;
using DRATEREX.IAP.Base;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay
{
    /// <summary>
    /// The overlay's way to IAPBase: the backend's items become the store's item database, and
    /// purchase results come back keyed by item ID.
    /// </summary>
    public class IAPBaseConnector : IIAPBaseConnector
    {
        private readonly IAPBase _iapBase = new IAPBase();

        public IAPBaseConnector()
        {
            _iapBase.OnRestoreFailed += () => OnRestoreFailed?.Invoke();
            _iapBase.OnPurchaseSucceed += itemData => OnPurchaseSucceed?.Invoke(itemData.ID);
            _iapBase.OnPurchaseFailed += (itemData, error) => OnPurchaseFailed?.Invoke(itemData.ID, error);
        }

        public event Action OnRestoreFailed;
        public event Action<string> OnPurchaseSucceed;
        public event Action<string, IAPBasePurchaseError> OnPurchaseFailed;

        public bool IsSetup { get; private set; }

        public List<IAPVendorData> GetMostUpdatedItemData()
        {
            return _iapBase.GetMostUpdatedItemData();
        }

        /// <summary>
        /// Rejected with a SetupException. It stays pending when the platform has no store.
        /// </summary>
        public Promise<List<IAPVendorData>> Setup(IAPBackendData iapData)
        {
            IAPItemDatabase itemDatabase = new IAPItemDatabase();
            foreach (IAPBackendItemData item in iapData.items)
            {
                itemDatabase.AddItem(new IAPVendorData(item.title.text, item.price, (int)item.type, item.id));
            }

            Promise<List<IAPVendorData>> promise = new Promise<List<IAPVendorData>>();
            _iapBase.OnSetupWasSuccessful += items =>
            {
                IsSetup = true;
                promise.Resolve(items);
            };
            _iapBase.OnSetupWasUnsuccessful += error => promise.Reject(new SetupException(error));
            _iapBase.Setup(BuildChecker.GetPlatform(), itemDatabase);
            return promise;
        }

        /// <summary>
        /// Before setup has succeeded, no purchase is possible: StoreNotSetup.
        /// </summary>
        public IAPBasePurchaseError PurchaseItem(string itemID)
        {
            return IsSetup ? _iapBase.Purchase(itemID) : IAPBasePurchaseError.StoreNotSetup;
        }

        public void Restore()
        {
            if (IsSetup)
            {
                _iapBase.Restore();
            }
        }

        public bool HasPurchasedItem(string itemID)
        {
            return _iapBase.IsPurchased(itemID);
        }

        /// <summary>
        /// Only a build with no platform store shows the backend's prices.
        /// </summary>
        public bool CurrentPlatformUsesBackendPrices()
        {
            return BuildChecker.GetPlatform() is UnknownPlatform;
        }

        public class SetupException : PromiseException
        {
            public readonly InitializeIAPBaseError Error;

            public SetupException(InitializeIAPBaseError error) : base("IAP setup failed: " + error)
            {
                Error = error;
            }
        }
    }
}
