/*
 * Gives localized text for an English string, as a promise.
 */
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay.UI
{
	public interface ILocalizator
	{
		IPromise<string> GetLocalizedText(string englishText);
	}
}
