/*
 * Backend tier for test mode; Production is the zero default.
 */
namespace DRATEREX.Base.TestMode
{
	public enum DPBaseTestModeTierType
	{
		Production,
		Preview,
		Staging
	}
}
