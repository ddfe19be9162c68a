/*
 * Anchor corners listed clockwise, with TopLeft as zero.
 */
namespace DRATEREX.IAP.Overlay.Data
{
	public enum AnchorPosition
	{
		TopLeft,
		TopRight,
		BottomRight,
		BottomLeft
	}
}
