using System;
using DPParentsLock;
using DRATEREX.IAP.Overlay.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// The parental gate in front of a purchase.
    /// </summary>
    public class ParentLocker : IParentLocker
    {
        public void OpenUnlockable(Action<bool> onAgeVerificationResult)
        {
            DPParentsLockManager.Show(onAgeVerificationResult, false, UnityIAPUIHelper.IsLandscape());
        }

        public void ForceClose()
        {
            DPParentsLockManager.Close();
        }
    }
}
