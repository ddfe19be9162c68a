/*
 * Event and parameter name strings for cross-promotion analytics, in three groups by constant
 * prefix: WebView, Flurry and Localytics. Several values repeat across groups, so one string in a
 * report may trace back to more than one constant.
 */
using UnityEngine;

namespace DRATEREX.CrossPromotion
{
	public static class CPAnalyticsConsts
	{
		/// <summary>
		/// WebView event values drop the WebView prefix and use CrossPromo instead; for example,
		/// WebViewPromoFeatureBuyTap is "CrossPromoFeatureBuyTap".
		/// </summary>
		public const string WebViewPromoFeatureBuyTap = "CrossPromoFeatureBuyTap";

		public const string WebViewPromoNormalBuyTap = "CrossPromoNormalBuyTap";

		public const string WebViewPromoFeatureVideoTap = "CrossPromoFeatureVideoTap";

		public const string WebViewPromoNormalVideoTap = "CrossPromoNormalVideoTap";

		public const string WebViewPromoNewsletterTap = "CrossPromoNewsletterTap";

		public const string WebViewPromoRateMeTap = "CrossPromoRateMeTap";

		public const string WebViewNewsPageVideoTap = "NewsPageVideoTap";

		public const string WebViewNewsPageLinkTap = "NewsPageLinkTap";

		/// <summary>
		/// The first four of these parameter keys have the same values as FlurryBundleIdentifier
		/// through FlurrySliderID below.
		/// </summary>
		public const string WebViewBundleIdentifier = "BundleIdentifier";

		public const string WebViewTileID = "TileID";

		public const string WebViewCategoryID = "CategoryID";

		public const string WebViewSliderID = "SliderID";

		public const string WebViewPageName = "PageName";

		public const string FlurryBundleIdentifier = "BundleIdentifier";

		public const string FlurryTileID = "TileID";

		public const string FlurryCategoryID = "CategoryID";

		public const string FlurrySliderID = "SliderID";

		public const string FlurryOnOffStatus = "OnOffStatus";

		/// <summary>
		/// Flurry event values put an underscore between the page and the action, as in
		/// CrossPromo_Enter.
		/// </summary>
		public const string FlurryPromoPageEnter = "CrossPromo_Enter";

		public const string FlurryPromoPageFeatureBuyTap = "CrossPromo_FeatureBuyTap";

		public const string FlurryPromoPageNormalBuyTap = "CrossPromo_NormalBuyTap";

		public const string FlurryPromoPageFeatureVideoTap = "CrossPromo_FeatureVideoTap";

		public const string FlurryPromoPageNormalVideoTap = "CrossPromo_NormalVideoTap";

		public const string FlurryPromoPageNewsletterTap = "CrossPromo_NewsletterTap";

		public const string FlurryPromoPageRateUsNativeIOSTap = "CrossPromo_RateUsTap_NativeIOS";

		public const string FlurryPromoPageRateUsTap = "CrossPromo_RateUsTap";

		public const string FlurryNewsPageEnter = "NewsPage_Enter";

		public const string FlurryNewsPageVideoTap = "NewsPage_VideoTap";

		public const string FlurryNewsPagePopupClosed = "NewsPopup_Closed";

		/// <summary>
		/// Unlike the other NewsPage events, this value has no underscore, and it equals
		/// WebViewNewsPageLinkTap.
		/// </summary>
		public const string FlurryNewsPageLinkTap = "NewsPageLinkTap";

		/// <summary>
		/// About-us constants map to values that start with Parents_, so reports list them under
		/// that name.
		/// </summary>
		public const string FlurryAboutUsPageTap = "Parents_Tap";

		public const string FlurryAboutUsPageEnter = "Parents_Enter";

		public const string FlurryAboutUsPagePrivacyPolicyTap = "Parents_PrivacyPolicyTap";

		public const string FlurryAboutUsPageSupportTap = "Parents_SupportTap";

		public const string FlurryAboutUsPageGameInfoTap = "Parents_GameInfoTap";

		/// <summary>
		/// The value reads ExpandTextTap, not LearnMoreTap; search reports by the value.
		/// </summary>
		public const string FlurryAboutUsPageLearnMoreTap = "Parents_ExpandTextTap";

		public const string FlurryAboutUsPageRateUsTap = "Parents_RateUsTap";

		public const string FlurryAboutUsPageRateUsNativeIOSTap = "Parents_RateUsTap_NativeIOS";

		public const string FlurryAboutUsPageNewsletterTap = "Parents_NewsletterTap";

		public const string FlurrySettingsPageEnter = "Settings_Enter";

		public const string FlurrySettingsPagePromoSwitch = "Settings_PromoTap";

		public const string FlurrySettingsPageResetData = "Settings_ResetData";

		/// <summary>
		/// Localytics values are phrases with spaces, such as "Promo Page Game Tap".
		/// </summary>
		public const string LocalyticsPromoPageGameTap = "Promo Page Game Tap";

		public const string LocalyticsNewsPageLinkTap = "News Page Link Tap";

		/// <summary>
		/// These are the same TRUE and FALSE strings as in DPAnalyticsLocalyticsConsts.
		/// </summary>
		public const string LocalyticsTrue = "TRUE";

		public const string LocalyticsFalse = "FALSE";

		public const string LocalyticsFeatured = "Featured";

		public const string LocalyticsGameId = "Game Id";

		public const string LocalyticsTileId = "Tile Id";

		public const string LocalyticsPageName = "Page Name";
	}
}
