using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// The store's scrolling list of items. It scrolls only between Initialize and Deactivate.
    /// </summary>
    public class ScrollView : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _scrollRect;

        /// <summary>
        /// A reset goes back to the start of the list: its left end, or its top in portrait.
        /// </summary>
        public void Initialize(bool resetPosition)
        {
            _scrollRect.enabled = true;
            if (resetPosition)
            {
                _scrollRect.horizontalNormalizedPosition = 0f;
                _scrollRect.verticalNormalizedPosition = 1f;
            }
        }

        public void Deactivate()
        {
            _scrollRect.enabled = false;
        }
    }
}
