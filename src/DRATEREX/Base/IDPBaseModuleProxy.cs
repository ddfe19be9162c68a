/*
 * Module proxy contract: load and initialize, give its key, report whether it is on screen.
 */
namespace DRATEREX.Base
{
	public interface IDPBaseModuleProxy
	{
		void LoadAndInitializeModule();

		string GetModuleKey();

		bool IsModuleOnScreen();
	}
}
