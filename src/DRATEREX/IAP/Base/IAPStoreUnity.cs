namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// The Unity editor's fake store. Its purchases are restored by hand.
    /// </summary>
    public class IAPStoreUnity : IAPStore
    {
        protected override bool CanRestore
        {
            get { return true; }
        }
    }
}
