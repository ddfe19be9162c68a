using DRATEREX.IAP.Overlay;
using DRATEREX.IAP.Overlay.Unity;

namespace DRATEREX.IAP
{
    /// <summary>
    /// The game's way to the store overlay. Until DPBase has launched the IAP module, the overlay
    /// calls do nothing and HasPurchasedItem answers from the saved item database.
    /// </summary>
    public static class IAP
    {
        private static IAPBaseConnector connector;
        private static StoreUIController controller;

        /// <summary>
        /// Told when the store is set up, opened or closed, and when an item is bought.
        /// </summary>
        public static IIAPListener Listener { get; set; }

        private static IAPBaseConnector Connector
        {
            get { return connector ?? (connector = new IAPBaseConnector()); }
        }

        internal static void Initialize(IDPBaseProxy dpBaseProxy)
        {
            UnityPlatformProvider provider = new UnityPlatformProvider();
            Popup.SetUp(provider.PopupDisplayer, provider.Translator);
            connector = new IAPBaseConnector();
            controller = new StoreUIController(provider, connector, dpBaseProxy);
            new IAPFlow(provider, connector, controller).Start();
        }

        public static void ShowStarterUI()
        {
            controller?.ShowStarterUI();
        }

        public static void HideStarterUI()
        {
            controller?.HideStarterUI();
        }

        public static void ShowStoreUI(string accessID)
        {
            controller?.ShowStoreUI(accessID);
        }

        public static bool HasPurchasedItem(string itemID)
        {
            return Connector.HasPurchasedItem(itemID);
        }
    }
}
