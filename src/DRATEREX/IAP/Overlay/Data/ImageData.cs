namespace DRATEREX.IAP.Overlay.Data
{
    /// <summary>
    /// A loaded image. Content is what IUIImage.ImageContent takes (a Sprite in Unity).
    /// </summary>
    public class ImageData
    {
        public readonly object Content;

        public ImageData(object content)
        {
            Content = content;
        }
    }
}
