/*
 * Item display size: Small or Large.
 */
namespace DRATEREX.IAP.Overlay.Data
{
	public enum ItemSize
	{
		Small,
		Large
	}
}
