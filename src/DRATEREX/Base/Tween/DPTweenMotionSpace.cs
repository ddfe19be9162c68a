/*
 * Coordinate space for a tween; NONE is the zero default.
 */
namespace DRATEREX.Base.Tween
{
	public enum DPTweenMotionSpace
	{
		NONE,
		LOCAL,
		GLOBAL
	}
}
