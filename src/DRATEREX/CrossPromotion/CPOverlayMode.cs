/*
 * Whether the overlay shows full cross-promotion or only the settings page.
 */
namespace DRATEREX.CrossPromotion
{
	public enum CPOverlayMode
	{
		FullCrossPromotion,
		SettingPageOnly
	}
}
