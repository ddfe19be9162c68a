/*
 * Overlay-side bridge to the store. Setup returns a promise of vendor data. PurchaseItem returns
 * an IAPBasePurchaseError, while purchase outcomes arrive through events that carry a string.
 */
using System;
using System.Collections.Generic;
using DRATEREX.IAP.Base;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay
{
	public interface IIAPBaseConnector
	{
		event Action OnRestoreFailed;

		event Action<string> OnPurchaseSucceed;

		event Action<string, IAPBasePurchaseError> OnPurchaseFailed;

		bool IsSetup
		{
			get;
		}

		List<IAPVendorData> GetMostUpdatedItemData();

		Promise<List<IAPVendorData>> Setup(IAPBackendData iapData);

		IAPBasePurchaseError PurchaseItem(string itemID);

		void Restore();

		bool HasPurchasedItem(string itemID);

		bool CurrentPlatformUsesBackendPrices();
	}
}
