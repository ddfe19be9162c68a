using DPParentsLock;
using DRATEREX.IAP.Overlay.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class ScreenInfo : IScreenInfo
    {
        /// <summary>
        /// The parental gate covers the screen while it is open.
        /// </summary>
        public bool IsScreenCovered()
        {
            return DPParentsLockManager.IsActiveAndVisible;
        }

        public bool IsLandscape()
        {
            return UnityIAPUIHelper.IsLandscape();
        }
    }
}
