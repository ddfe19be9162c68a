/*
 * Motion kind for a tween: move, scale, rotate or shake.
 */
namespace DRATEREX.Base.Tween
{
	public enum DPTweenMotionType
	{
		NONE,
		MOVE,
		SCALE,
		ROTATE,
		SHAKE
	}
}
