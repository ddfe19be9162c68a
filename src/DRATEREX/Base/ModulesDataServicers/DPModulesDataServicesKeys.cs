/*
 * Module data keys; the value of crossPromotionData spells crosspromotionData in lower case.
 */
namespace DRATEREX.Base.ModulesDataServicers
{
	public static class DPModulesDataServicesKeys
	{
		public const string crossPromotionData = "crosspromotionData";

		public const string iapData = "iapData";

		public const string interstitialData = "interstitialData";
	}
}
