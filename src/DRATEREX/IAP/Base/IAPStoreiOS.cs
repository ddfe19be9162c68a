namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// The App Store. Its purchases are restored by hand.
    /// </summary>
    public class IAPStoreiOS : IAPStore
    {
        protected override bool CanRestore
        {
            get { return true; }
        }
    }
}
