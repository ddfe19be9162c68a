using System;

namespace DRATEREX.IAP.Overlay.Data
{
    [Serializable]
    public class LabelData
    {
        public string text;
        public Color color;
    }

    /// <summary>
    /// color is the button's own colour; its text keeps the prefab's.
    /// </summary>
    [Serializable]
    public class ButtonData
    {
        public string text;
        public Color color;
    }

    /// <summary>
    /// An empty text means the item has no sticker.
    /// </summary>
    [Serializable]
    public class StickerData
    {
        public string text;
        public Color color;
        public AnchorPosition position;
    }
}
