/*
 * Kinds of game settings module, with NONE as the zero default.
 */
namespace DRATEREX.Base.GameSettings
{
	public enum DPGameSettingsModuleType
	{
		NONE,
		SFX,
		MUSIC,
		CROSSPROMOTION,
		RESETIAP,
		RESETGAME,
		CUSTOM
	}
}
