/*
 * Backend data loading errors; None is zero.
 */
namespace DRATEREX.IAP.Overlay.Data
{
	public enum LoadingError
	{
		None,
		CacheError,
		DifferentCacheVersion,
		CannotConnect
	}
}
