namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Marks the store's close button.
    /// </summary>
    public class CloseButton : UIButton
    {
    }
}
