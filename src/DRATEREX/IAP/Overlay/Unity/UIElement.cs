using DRATEREX.IAP.Overlay.UI;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// A part of the overlay shown by activating its object. Initialize runs once, before the
    /// part is used.
    /// </summary>
    public class UIElement : MonoBehaviour, IUIElement
    {
        public virtual void Initialize()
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
