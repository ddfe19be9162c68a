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
        /// A reset stops the list and puts it back at its start: its left end, or its top in
        /// portrait.
        /// </summary>
        public void Initialize(bool resetPosition)
        {
            _scrollRect.enabled = true;
            if (resetPosition)
            {
                _scrollRect.velocity = Vector2.zero;
                _scrollRect.content.anchoredPosition = Vector2.zero;
            }
        }

        public void Deactivate()
        {
            _scrollRect.enabled = false;
        }
    }
}
