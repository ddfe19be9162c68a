/*
 * Transform kind a tween drives; NONE is the zero default.
 */
namespace DRATEREX.Base.Tween
{
	public enum DPTweenMotionTransformType
	{
		NONE,
		RECT,
		GENERAL
	}
}
