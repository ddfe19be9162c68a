/*
 * Screen checks: whether it is covered and whether it is landscape.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IScreenInfo
	{
		bool IsScreenCovered();

		bool IsLandscape();
	}
}
