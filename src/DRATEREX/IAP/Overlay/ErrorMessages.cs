/*
 * Maps purchase and setup error codes to the English text a popup shows. It also returns the
 * code's integer value as the popup ID, so a logged popup can be matched to its error. The two
 * overloads work the same way, and any code without its own case gets the shared try-again text.
 * Popup translates the text before it is displayed.
 */
using DRATEREX.IAP.Base;

namespace DRATEREX.IAP.Overlay
{
    /// <summary>
    /// The English message shown for each error; the popup ID is the error's number.
    /// </summary>
    public static class ErrorMessages
    {
        private const string TryAgain = "Something went wrong. Please try again later.";

        public static string GetEnglishMessage(IAPBasePurchaseError error, out int popupID)
        {
            // Set before the switch, so every path, the default one included, returns an ID.
            popupID = (int)error;
            switch (error)
            {
                case IAPBasePurchaseError.None:
                    return "Thank you for your purchase!";
                // These two codes share one message but keep distinct popup IDs, because the ID
                // comes from the code and not from the text.
                case IAPBasePurchaseError.IAPUnavailable:
                case IAPBasePurchaseError.StoreNotSetup:
                    return "Purchases are not available right now. Please try again later.";
                case IAPBasePurchaseError.ExistingPurchasePending:
                    return "A purchase is already in progress.";
                case IAPBasePurchaseError.ItemUnavailable:
                    return "This item is not available.";
                case IAPBasePurchaseError.UserCancelled:
                    return "The purchase was cancelled.";
                case IAPBasePurchaseError.PaymentDeclined:
                    return "The payment was declined.";
                case IAPBasePurchaseError.DuplicateTransaction:
                    return "You already own this item.";
                default:
                    return TryAgain;
            }
        }

        public static string GetEnglishMessage(InitializeIAPBaseError error, out int popupID)
        {
            popupID = (int)error;
            switch (error)
            {
                case InitializeIAPBaseError.NoInternet:
                    return "We had an issue connecting to the internet, please check your connection and try again.";
                case InitializeIAPBaseError.IAPDisabledOnDevice:
                    return "Purchases are turned off on this device.";
                case InitializeIAPBaseError.NoIAPItems:
                    return "There is nothing to buy right now.";
                // Any setup code not listed above shows the generic try-again text and still
                // carries its own popup ID.
                default:
                    return TryAgain;
            }
        }
    }
}
