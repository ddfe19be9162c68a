/*
 * Key strings for reading runtime settings, grouped by prefix into build info, base switches,
 * purchase, advertisement, cross-promotion, analytics and interstitial settings. Most values equal
 * their constant's name, so a key can be read straight from the identifier. The two crosspromotion
 * keys below are the exceptions.
 */
namespace DRATEREX.Base.Data
{
	public static class DPBaseRuntimeKeysData
	{
		public const string commitID = "commitID";

		public const string platform = "platform";

		public const string planName = "planName";

		public const string baseKillOutgoingTraffic = "baseKillOutgoingTraffic";

		public const string baseKillParentsLock = "baseKillParentsLock";

		public const string baseForceTestModeOn = "baseForceTestModeOn";

		public const string iapEnabled = "iapEnabled";

		public const string iapVersion = "iapVersion";

		public const string iapApiVersion = "iapApiVersion";

		public const string iapHuaweiAppID = "iapHuaweiAppID";

		public const string iapHuaweiCPID = "iapHuaweiCPID";

		public const string iapHuaweiPublicPaymentKey = "iapHuaweiPublicPaymentKey";

		public const string iapHuaweiPrivatePaymentKey = "iapHuaweiPrivatePaymentKey";

		public const string advertismentEnabled = "advertismentEnabled";

		public const string advertismentUseTestAds = "advertismentUseTestAds";

		public const string advertismentVersion = "advertismentVersion";

		/// <summary>
		/// The value starts with lowercase crosspromotion while the constant is
		/// crossPromotionEnabled, so a lookup built from the constant's name would not match this
		/// key.
		/// </summary>
		public const string crossPromotionEnabled = "crosspromotionEnabled";

		/// <summary>
		/// This value also uses lowercase crosspromotion; crossPromotionApiVersion and
		/// crossPromotionOverlayID below keep the capital P in their values.
		/// </summary>
		public const string crossPromotionVersion = "crosspromotionVersion";

		public const string crossPromotionApiVersion = "crossPromotionApiVersion";

		public const string crossPromotionOverlayID = "crossPromotionOverlayID";

		public const string analyticsFlurryEnabled = "analyticsFlurryEnabled";

		public const string analyticsLocalyticsEnabled = "analyticsLocalyticsEnabled";

		public const string analyticsLocalyticsPushNotificationsEnabled = "analyticsLocalyticsPushNotificationsEnabled";

		public const string analyticsKeyFlurry = "analyticsKeyFlurry";

		public const string analyticsKeyLocalytics = "analyticsKeyLocalytics";

		public const string interstitialEnabled = "interstitialEnabled";

		public const string interstitialVersion = "interstitialVersion";

		public const string interstitialApiVersion = "interstitialApiVersion";
	}
}
