/*
 * IAP calls into the base: an init notice, the backend version, the A/B group, screen state and a
 * promise of fetched data.
 */
namespace DRATEREX.IAP
{
	public interface IDPBaseProxy
	{
		void DoModuleInitialized();

		void SetBackendVersionRequested();

		void SetABTesting(DRATEREX.IAP.Overlay.Data.ABTesting abTesting);

		bool IsScreenBusy();

		void SetModuleOnScreen(bool onScreen);

		DRATEREX.IAP.Promises.IPromise<string> GetFetchedData();
	}
}
