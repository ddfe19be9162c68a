/*
 * Text snippet under the DPInterstitial language module, rerunning the base Start each time the
 * object is enabled.
 */
using DRATEREX.Base.Language;

namespace DRATEREX.Interstitial
{
	public class DPInterstitialTextSnippet : DPBaseLanguageTextSnippet
	{
		protected override string GetModuleKey()
		{
			return "DPInterstitial";
		}

		private void OnEnable()
		{
			Start();
		}

		protected override void Start()
		{
			base.Start();
		}
	}
}
