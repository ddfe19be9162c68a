/*
 * Holds the inspector-assigned landscape and portrait variants of the starter UI and the store UI,
 * and returns the variant matching the requested orientation.
 */
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class UnityUIStorage : MonoBehaviour
    {
        [SerializeField]
        private UnityStarterUI _starterLandscape;

        [SerializeField]
        private UnityStarterUI _starterPortrait;

        [SerializeField]
        private UnityStoreUI _storeLandscape;

        [SerializeField]
        private UnityStoreUI _storePortrait;

        public IStarterUI GetStarterUI(bool isLandscape)
        {
            // Passing true returns the landscape variant and false the portrait one.
            return isLandscape ? _starterLandscape : _starterPortrait;
        }

        public IStoreUI GetStoreUI(bool isLandscape)
        {
            return isLandscape ? _storeLandscape : _storePortrait;
        }
    }
}
