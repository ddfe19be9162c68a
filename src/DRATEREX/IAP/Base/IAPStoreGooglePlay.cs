namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// The Google Play store. It restores purchases by itself at setup, so a
    /// restore by hand is not offered.
    /// </summary>
    public class IAPStoreGooglePlay : IAPStore
    {
    }
}
