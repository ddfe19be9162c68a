/*
 * Store contract in which Setup takes the items sold and its results come back through events, not
 * return values. Purchase and RestorePurchases also report through success and failure events.
 * Handlers must therefore be attached before these calls, or their results go unseen.
 */
using System;
using System.Collections.Generic;

namespace DRATEREX.IAP.Base
{
	public interface IStore
	{
		event Action OnSetupSucceeded;

		event Action<List<IAPVendorData>> OnRestoringSucceeded;

		event Action<RestoreIAPBaseError> OnRestoringFailed;

		event Action<InitializeIAPBaseError> OnSetupFailed;

		event Action<IAPVendorData> OnPurchasingSucceeded;

		event Action<IAPVendorData, IAPBasePurchaseError> OnPurchasingFailed;

		void Setup(List<IAPVendorData> itemsSold);

		List<IAPVendorData> GetProducts();

		List<IAPVendorData> GetBoughtProducts();

		bool CanPurchase(IAPVendorData itemData);

		void Purchase(IAPVendorData itemData);

		void RestorePurchases();
	}
}
