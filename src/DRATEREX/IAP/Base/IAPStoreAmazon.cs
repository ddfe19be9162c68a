namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// The Amazon Appstore. It restores purchases by itself at setup, so a
    /// restore by hand is not offered.
    /// </summary>
    public class IAPStoreAmazon : IAPStore
    {
    }
}
