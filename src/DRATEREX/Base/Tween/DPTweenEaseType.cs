/*
 * Names of easing curves for tweens. Each family except Linear has In, Out and InOut forms. Linear
 * has four forms, and LinearNone is the zero default.
 */
namespace DRATEREX.Base.Tween
{
	public enum DPTweenEaseType
	{
		LinearNone,
		LinearEaseIn,
		LinearEaseOut,
		LinearEaseInOut,
		BounceIn,
		BounceOut,
		BounceInOut,
		BackIn,
		BackOut,
		BackInOut,
		CircularIn,
		CircularOut,
		CircularInOut,
		CubicIn,
		CubicOut,
		CubicInOut,
		ElasticIn,
		ElasticOut,
		ElasticInOut,
		ExpoIn,
		ExpoOut,
		ExpoInOut,
		QuadIn,
		QuadOut,
		QuadInOut,
		QuartIn,
		QuartOut,
		QuartInOut,
		QuintIn,
		QuintOut,
		QuintInOut,
		SineIn,
		SineOut,
		SineInOut,
		StrongIn,
		StrongOut,
		StrongInOut
	}
}
