/*
 * Restore failure reasons; unlike the other error enums, zero here is Unknown.
 */
namespace DRATEREX.IAP.Base
{
	public enum RestoreIAPBaseError
	{
		Unknown,
		NotImplemented
	}
}
