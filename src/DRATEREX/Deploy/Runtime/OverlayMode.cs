/*
 * Overlay mode: Full, or the settings page alone.
 */
namespace DRATEREX.Deploy.Runtime
{
	public enum OverlayMode
	{
		Full,
		SettingsPageOnly
	}
}
