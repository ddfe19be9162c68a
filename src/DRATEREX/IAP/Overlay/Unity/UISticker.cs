/*
 * Setting the sticker's data writes its text, converts the backend colour for its background and
 * pins it to one corner of its item.
 */
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// A sticker in one corner of an item, shown only when it has a text.
    /// </summary>
    public class UISticker : UIElement, IUISticker
    {
        /// <summary>
        /// The corners in AnchorPosition order.
        /// </summary>
        private static readonly Vector2[] Corners = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };

        [SerializeField]
        private Text _text;
        [SerializeField]
        private Image _background;

        private StickerData _stickerData;

        public StickerData StickerData
        {
            get { return _stickerData; }
            set
            {
                _stickerData = value;
                _text.text = value.text;
                _background.color = ColorConvertor.Convert(value.color);
                RectTransform rectTransform = GetComponent<RectTransform>();
                // Anchors and pivot share one corner, so with a zero offset the sticker sits flush
                // in it. For example, index 1 gives (1,1), the top right. The position's value
                // indexes Corners, so it must be 0 to 3.
                rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = Corners[(int)value.position];
                rectTransform.anchoredPosition = Vector2.zero;
                // Visibility is set last: an empty or null text hides the sticker, but its data is
                // still applied.
                gameObject.SetActive(!string.IsNullOrEmpty(value.text));
            }
        }
    }
}
