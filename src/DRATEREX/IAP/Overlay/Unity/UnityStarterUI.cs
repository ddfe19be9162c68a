/*
 * Exposes the shop button over the game and toggles its exclamation point. Interaction is switched
 * through the GraphicRaycaster, so the shop button stays visible but ignores touches while
 * interaction is off.
 */
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// The shop button shown over the game, with its exclamation point.
    /// </summary>
    public class UnityStarterUI : UIElement, IStarterUI
    {
        [SerializeField]
        private UIButton _shopButton;
        [SerializeField]
        private GameObject _exclamationPoint;
        [SerializeField]
        private GraphicRaycaster _graphicRaycaster;

        public IUIButton ShopButton { get { return _shopButton; } }

        public void DisplayExclamationPoint()
        {
            _exclamationPoint.SetActive(true);
        }

        public void HideExclamationPoint()
        {
            _exclamationPoint.SetActive(false);
        }

        public void EnableInteraction()
        {
            _graphicRaycaster.enabled = true;
        }

        public void DisableInteraction()
        {
            // Only raycasting stops. The objects stay active and drawn.
            _graphicRaycaster.enabled = false;
        }
    }
}
