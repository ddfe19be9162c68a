// Stand-in for the platform stores reached through Unity IAP (UnityEngine.Purchasing): no store is
// reachable and nothing is sold. Every product answers "not purchased" and every purchase fails as
// declined; only a test's own call to SetOwned makes the store hold a product as owned, and buying
// an owned product answers "duplicate transaction".
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        DuplicateTransaction
    }

    public static class StoreService
    {
        private static readonly HashSet<string> owned = new HashSet<string>();

        static StoreService()
        {
            EngineHost.Resetting += owned.Clear;
        }

        public static bool IsOwned(string productId)
        {
            return owned.Contains(productId);
        }

        /// <summary>
        /// Calls back with the failure reason, or with null for a purchase that succeeded.
        /// </summary>
        public static void Purchase(string productId, Action<PurchaseFailureReason?> onFinished)
        {
            onFinished(IsOwned(productId) ? PurchaseFailureReason.DuplicateTransaction : PurchaseFailureReason.PaymentDeclined);
        }

        /// <summary>
        /// For tests only: the store holds the product as owned, as after a purchase made elsewhere.
        /// </summary>
        public static void SetOwned(string productId)
        {
            owned.Add(productId);
        }
    }
}
