/*
 * Write-only setters for test mode's enabled flag and tier.
 */
namespace DRATEREX.Base.TestMode.Services
{
	public interface IDPBaseTestModeDataSetter
	{
		bool IsTestModeEnabled
		{
			set;
		}

		DPBaseTestModeTierType TestModeTierType
		{
			set;
		}
	}
}
