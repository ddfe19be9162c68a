using DRATEREX.IAP.Overlay.UI;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// A part of the overlay shown by activating its object. The parts set themselves up in Awake,
    /// so Initialize has nothing left to do.
    /// </summary>
    public class UIElement : MonoBehaviour, IUIElement
    {
        public void Initialize()
        {
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
