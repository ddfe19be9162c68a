using System;
using System.Collections.Generic;

namespace DRATEREX.IAP.Overlay.Data
{
    /// <summary>
    /// The store overlay's data from the backend (JSON, field names as keys): the items on sale and
    /// how the store shows them.
    /// </summary>
    [Serializable]
    public class IAPBackendData
    {
        /// <summary>
        /// The layout version this SDK reads; a cache of another version is not used.
        /// </summary>
        public const int CurrentVersion = 1;

        public int version;
        public ABTesting abTesting;
        public Color backgroundColor;
        public List<IAPBackendItemData> items = new List<IAPBackendItemData>();
    }

    [Serializable]
    public class IAPBackendItemData
    {
        /// <summary>
        /// The store's product ID.
        /// </summary>
        public string id;
        public ItemType type;
        public ItemSize size;
        public ItemPlacement placement;
        /// <summary>
        /// Shown where the store gives no price of its own.
        /// </summary>
        public string price;
        /// <summary>
        /// Label texts are English; the store shows them translated.
        /// </summary>
        public LabelData title = new LabelData();
        public LabelData description = new LabelData();
        public ButtonData buyButton = new ButtonData();
        public StickerData sticker = new StickerData();
        public string imageURL;
        /// <summary>
        /// Empty when the item has no video.
        /// </summary>
        public string videoURL;
    }
}
