/*
 * String keys that name the modules; each value equals its constant's name, so DPIAP is "DPIAP".
 */
namespace DRATEREX.Base
{
	public static class DPBaseModuleKeys
	{
		public const string DPBase = "DPBase";

		public const string DPAdvertisement = "DPAdvertisement";

		public const string DPAnalytics = "DPAnalytics";

		public const string DPCrosspromotion = "DPCrosspromotion";

		public const string DPIAP = "DPIAP";

		public const string DPInterstitial = "DPInterstitial";

		public const string DPGameProxy = "DPGameProxy";
	}
}
