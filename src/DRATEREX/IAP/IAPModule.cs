/*
 * Connects the IAP overlay and DPBase in both directions. DPBase starts the module through
 * LoadAndInitializeModule, which passes this object to IAP.Initialize. The overlay then calls back
 * through it to report that it is initialized, to claim the screen and to fetch its backend data.
 * The only state is the on-screen flag: SetModuleOnScreen writes it, and IsModuleOnScreen and
 * IsScreenBusy read it.
 */
using DRATEREX.Base;
using DRATEREX.Base.ModulesDataServicers;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP
{
    /// <summary>
    /// The IAP overlay as a module of DPBase, and DPBase as the overlay sees it.
    /// </summary>
    public class IAPModule : IDPBaseModuleProxy, IDPBaseProxy
    {
        private bool _onScreen;

        public void LoadAndInitializeModule()
        {
            IAP.Initialize(this);
        }

        public string GetModuleKey()
        {
            return DPBaseModuleKeys.DPIAP;
        }

        public bool IsModuleOnScreen()
        {
            return _onScreen;
        }

        public void DoModuleInitialized()
        {
            DPBase.Instance.SetModuleInitialized(this);
        }

        public void SetBackendVersionRequested()
        {
            DPLogger.Log("DPIAP: backend version requested");
        }

        public void SetABTesting(ABTesting abTesting)
        {
            DPLogger.Log("DPIAP: A/B testing group " + abTesting);
        }

        /// <summary>
        /// Busy while another module of DPBase shows something.
        /// </summary>
        public bool IsScreenBusy()
        {
            // True only when DPBase reports something on screen and this module has not marked
            // itself on screen, so the overlay never counts as busy because of itself.
            return DPBase.IsOnScreen && !_onScreen;
        }

        public void SetModuleOnScreen(bool onScreen)
        {
            _onScreen = onScreen;
        }

        public IPromise<string> GetFetchedData()
        {
            return DPBase.Instance.FetchModuleData(DPModulesDataServicesKeys.iapData);
        }
    }
}
