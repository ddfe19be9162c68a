/*
 * Versioned parser: gives its version, checks the current file and updates the previous version.
 */
namespace DRATEREX.IAP.Base
{
	public interface IParser
	{
		int GetVersion();

		bool CanParseCurrentFile();

		void UpdatePreviousVersion();
	}
}
