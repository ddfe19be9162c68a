/*
 * Loads the IAP views as a promise.
 */
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUILoader
	{
		IPromise<IAPViews> LoadUI();
	}
}
