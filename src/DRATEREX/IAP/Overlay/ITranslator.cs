/*
 * Gives localized text for an English string, as a promise.
 */
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay
{
	public interface ITranslator
	{
		IPromise<string> GetLocalizedText(string englishText);
	}
}
