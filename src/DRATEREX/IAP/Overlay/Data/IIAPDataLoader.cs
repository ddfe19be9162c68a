/*
 * Loads backend data from cache or the internet and returns promises; forceRefresh defaults to
 * false.
 */
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay.Data
{
	public interface IIAPDataLoader
	{
		bool HasDataCached
		{
			get;
		}

		IPromise<BackendDataLoadingResult> LoadFromCache();

		IPromise SaveToCache(IAPBackendData data);

		IPromise<BackendDataLoadingResult> LoadFromInternet(IDPBaseProxy moduleProxy, bool forceRefresh = false);
	}
}
