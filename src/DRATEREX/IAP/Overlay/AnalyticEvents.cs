/*
 * Event names, parameter keys and parameter values for IAP analytics. Constants ending in Event
 * are event names, those ending in Param are keys, and those ending in Value are values. The
 * Localytics-prefixed constants form a separate set.
 */
namespace DRATEREX.IAP.Overlay
{
	public static class AnalyticEvents
	{
		public const string ABTestingParam = "ABTesting";

		public const string EnterEvent = "IAP_Enter";

		public const string AccessIDParam = "AccessID";

		public const string BigBuyTapEvent = "IAP_BigBuyTap";

		public const string SmallBuyTapEvent = "IAP_SmallBuyTap";

		public const string BigVideoTapEvent = "IAP_BigVideoTap";

		public const string SmallVideoTapEvent = "IAP_SmallVideoTap";

		public const string ProductIDParam = "ProductID";

		public const string TileIDParam = "TileID";

		public const string PurchaseScreenShownEvent = "IAP_PurchaseScreenShown";

		public const string PurchaseResultEvent = "IAP_PurchaseResult";

		/// <summary>
		/// Its value is just "Purchase", not PurchaseStatus.
		/// </summary>
		public const string PurchaseStatusParam = "Purchase";

		/// <summary>
		/// Outcome strings are uppercase and may contain spaces, such as "CURRENTLY BUYING".
		/// SuccessValue and FailValue match the Localytics status strings.
		/// </summary>
		public const string CurrentlyBuyingValue = "CURRENTLY BUYING";

		public const string AlreadyBoughtValue = "ALREADY BOUGHT";

		public const string IAPUnavailableValue = "IAP UNAVAILABLE";

		public const string ItemUnavailableValue = "ITEM UNAVAILABLE";

		public const string StoreNotSetupValue = "STORE NOT SETUP";

		public const string SuccessValue = "SUCCESS";

		public const string FailValue = "FAIL";

		public const string LocalyticsPurchaseStatus = "IAP Purchase Status";

		public const string LocalyticsItemId = "Item Id";

		public const string LocalyticsStatus = "Status";

		public const string LocalyticsStatusSuccess = "SUCCESS";

		public const string LocalyticsStatusFail = "FAIL";
	}
}
