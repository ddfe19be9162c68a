/*
 * Easing function signature: four double inputs and one double result.
 */
namespace DRATEREX.Base.Tween
{
	public delegate double EaseDelegate(double t, double b, double c, double d);
}
