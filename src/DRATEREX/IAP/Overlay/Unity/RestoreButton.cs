namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Marks the store's restore-purchases button.
    /// </summary>
    public class RestoreButton : UIButton
    {
    }
}
