using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DRATEREX.IAP;
using ModestTree;

public class IAPListener : IIAPListener
{
	/// <summary>
	/// The DPIAPItemIDPrefx.
	/// This is used to get item from DataProxies
	/// </summary>
	public const string DPIAPItemIDPrefix = "com.zenletix.restaurant3.";

	/// <summary>
	/// The composite data proxies.
    /// This come from Resources/CompositeDataProxies
	/// </summary>
	private List<DataProxy> compositeDataProxies = new List<DataProxy>();
	
	/// <summary>
	/// Event for do setup completed.
    /// When Unity IAP setup is completed. load dp compositeDataProxies
	/// </summary>
	public void DoSetupCompleted ()
	{
        compositeDataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();
	}

	/// <summary>
	/// Event for toogle store ui
    /// When the store UI is toggled
	/// </summary>
	/// <param name="isOpen">If set to <c>true</c> is open.</param>
	public void DoToggleStoreUI (bool isOpen)
	{
		// Loaded again here in case the store opens before setup has completed.
		if (compositeDataProxies == null || compositeDataProxies.Count <= 0) {
			compositeDataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();
		}

		// check if user have bought all
		var dataProxyUnlockAll = compositeDataProxies.Where(dp => dp.Id != Id.themebundle_all01).All(dp => dp.HasUnlocked.Value);

		if (dataProxyUnlockAll) {
			IAP.HideStarterUI ();
		}
	}

	/// <summary>
	/// Event for product bought
    /// When Unity IAP buy a product
	/// </summary>
	public void DoItemBought (string ID)
	{
		DPLogger.Log("purchased item "+ID);
		// set unlock
        compositeDataProxies.Where(compositeDataProxy => ID == DPIAPItemIDPrefix + compositeDataProxy.Id.ToString()).ForEach(compositeDataProxy => {
			compositeDataProxy.HasUnlocked.Value = true;
		});
	}
}
