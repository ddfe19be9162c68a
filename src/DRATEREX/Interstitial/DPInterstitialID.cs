/*
 * Image names of the known interstitials, matched against entry names in the configuration and
 * used as sprite file names.
 */
namespace DRATEREX.Interstitial {
	public class DPInterstitialID
	{
		public const string InterstitialDeveloperTest      = "InterstitialDeveloperTest"; //Just for developers test
		public const string InterstitialZenleTix            = "InterstitialZenleTix";
		public const string InterstitialEvrelorCityFree      = "InterstitialEvrelorCityFree";
		public const string InterstitialMall               = "InterstitialMall";
		/// <summary>
		/// The only name that the components controller gives a Chinese image variant.
		/// </summary>
		public const string InterstitialPlus               = "InterstitialPlus";
		public const string InterstitialRestaurant3        = "InterstitialRestaurant3";
		public const string InterstitialTown               = "InterstitialTown";
		public const string InterstitialTownUpdate         = "InterstitialTownUpdate";
	}
}
