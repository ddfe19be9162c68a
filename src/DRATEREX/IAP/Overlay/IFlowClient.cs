/*
 * Receives the steps of the IAP flow: UI loaded, module initialized, cached or downloaded backend
 * data, failure to connect, and store setup success or failure. DoModuleInitialized defaults to
 * ABTesting.None.
 */
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;

namespace DRATEREX.IAP.Overlay
{
	public interface IFlowClient
	{
		IDPBaseProxy DPBaseProxy
		{
			get;
		}

		void DoUILoaded(IAPViews views);

		void DoModuleInitialized(ABTesting currentABTesting = ABTesting.None);

		void DoCachedBackendDataLoaded(IAPBackendData data);

		void DoCannotConnectBackendServer();

		void DoBackendDataDownloaded(IAPBackendData data);

		void DoIAPBaseSetupSucceeded(IAPBackendData data);

		void DoIAPBaseSetupFailed(DRATEREX.IAP.Base.InitializeIAPBaseError error);
	}
}
