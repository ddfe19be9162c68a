/*
 * Setup failure reasons, with None as the zero value.
 */
namespace DRATEREX.IAP.Base
{
	public enum InitializeIAPBaseError
	{
		None,
		Unknown,
		NoInternet,
		IAPDisabledOnDevice,
		NoIAPItems,
		AppUnknown
	}
}
