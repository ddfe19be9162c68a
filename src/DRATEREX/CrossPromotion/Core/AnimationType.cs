/*
 * Animation direction: none, in or out; NONE is zero.
 */
namespace DRATEREX.CrossPromotion.Core
{
	public enum AnimationType
	{
		NONE,
		IN,
		OUT
	}
}
