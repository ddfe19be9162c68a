using System.Collections;
using DRATEREX.IAP.Overlay.UI;
using DRATEREX.IAP.Promises;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Loads the overlay scene next to the game's and takes its views for the screen's
    /// orientation. The promise is rejected when the scene holds no UnityUIStorage.
    /// </summary>
    public class UILoader : IUILoader
    {
        public const string OverlayScenePath = "Assets/DPInAppPurchase/Assets/Overlay/Scene/IAPOverlay.unity";

        public IPromise<IAPViews> LoadUI()
        {
            UnityPromise<IAPViews> promise = new UnityPromise<IAPViews>();
            promise.Coroutine = Load(promise);
            promise.Start();
            return promise;
        }

        private static IEnumerator Load(UnityPromise<IAPViews> promise)
        {
            yield return SceneManager.LoadSceneAsync(OverlayScenePath, LoadSceneMode.Additive);

            UnityUIStorage storage = Object.FindObjectOfType<UnityUIStorage>();
            if (storage == null)
            {
                promise.Error = "No UnityUIStorage in " + OverlayScenePath;
                yield break;
            }

            bool isLandscape = UnityIAPUIHelper.IsLandscape();
            promise.Result = new IAPViews(storage.GetStarterUI(isLandscape), storage.GetStoreUI(isLandscape));
        }
    }
}
