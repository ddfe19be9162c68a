/*
 * One key used both in remote settings and in the PlayerPrefs cache.
 */
namespace DRATEREX.Interstitial
{
	public class DPInterstitialKeys
	{      
		//RemoteSetting Keys
		public const string InterstitialConfigData = "InterstitialConfigData";
	}
}
