/*
 * A/B test groups A to G; None is zero.
 */
namespace DRATEREX.IAP.Overlay.Data
{
	public enum ABTesting
	{
		None,
		A,
		B,
		C,
		D,
		E,
		F,
		G
	}
}
