using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// One item of the store. A greyed-out item is one already bought: its buy button can't be
    /// pressed.
    /// </summary>
    public class UIItem : UIElement, IUIItem
    {
        [SerializeField]
        private ItemSize _itemSize;
        [SerializeField]
        private UILabel _title;
        [SerializeField]
        private UILabel _description;
        [SerializeField]
        private UIButton _buyButton;
        [SerializeField]
        private UIButton _videoButton;
        [SerializeField]
        private UIImage _image;
        [SerializeField]
        private UISticker _sticker;

        private bool _greyedOut;

        public string ID { get; set; }
        public ItemSize ItemSize { get { return _itemSize; } }
        public IUILabel Title { get { return _title; } }
        public IUILabel Description { get { return _description; } }
        public IUIButton BuyButton { get { return _buyButton; } }
        public IUIButton VideoButton { get { return _videoButton; } }
        public IUIImage Image { get { return _image; } }
        public IUISticker Sticker { get { return _sticker; } }

        /// <summary>
        /// Cells are the item's size plus the gap apart, to the right and downward. In portrait a
        /// small item is drawn at SmallItemScalePortrait, and so are its cells.
        /// </summary>
        public ItemPlacement Placement
        {
            set
            {
                float scale = _itemSize == ItemSize.Small && !UnityIAPUIHelper.IsLandscape() ? UnityIAPUIHelper.SmallItemScalePortrait : 1f;
                RectTransform rectTransform = GetComponent<RectTransform>();
                Vector2 cell = (rectTransform.sizeDelta + UnityIAPUIHelper.GapBetweenItems) * scale;
                rectTransform.anchoredPosition = new Vector2(value.column * cell.x, -value.row * cell.y);
                rectTransform.localScale = Vector3.one * scale;
            }
        }

        public bool GreyedOut
        {
            get { return _greyedOut; }
            set
            {
                _greyedOut = value;
                _buyButton.Interactable = !value;
            }
        }

        public override void Initialize()
        {
            _buyButton.Initialize();
            _videoButton.Initialize();
        }

        public void Recycle()
        {
            Hide();
            _videoButton.Hide();
            ID = null;
            GreyedOut = false;
        }

        public void ShowVideoButton()
        {
            _videoButton.Show();
        }
    }
}
