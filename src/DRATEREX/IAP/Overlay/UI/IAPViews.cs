namespace DRATEREX.IAP.Overlay.UI
{
    /// <summary>
    /// The two views of the store overlay: the starter's shop button and the store itself.
    /// </summary>
    public class IAPViews
    {
        public readonly IStarterUI StarterUI;
        public readonly IStoreUI StoreUI;

        public IAPViews(IStarterUI starterUI, IStoreUI storeUI)
        {
            StarterUI = starterUI;
            StoreUI = storeUI;
        }
    }
}
