/*
 * Mixes two colors linearly, with overloads that default to an even split. One variant mixes all
 * four channels; the other mixes only RGB and adds the two alphas.
 */
using UnityEngine;

public static class ColorExtensions {
    public static Color Blend(this Color sourceColor, Color blendColor) => Blend(sourceColor, blendColor, 0.5f);

    public static Color Blend(this Color sourceColor, Color blendColor, float proportion) {
        // proportion is the weight of sourceColor after clamping to [0,1]. For example, 0.25 gives
        // 25% source and 75% blendColor, and 2 is treated as 1, giving pure source.
        proportion = Mathf.Clamp01(proportion);
        var r = (sourceColor.r * proportion) + (blendColor.r * (1f - proportion));
        var g = (sourceColor.g * proportion) + (blendColor.g * (1f - proportion));
        var b = (sourceColor.b * proportion) + (blendColor.b * (1f - proportion));
        var a = (sourceColor.a * proportion) + (blendColor.a * (1f - proportion));
        return new Color(r, g, b, a);
    }

    public static Color BlendRGB(this Color sourceColor, Color blendColor) => BlendRGB(sourceColor, blendColor, 0.5f);

    public static Color BlendRGB(this Color sourceColor, Color blendColor, float proportion) {
        proportion = Mathf.Clamp01(proportion);
        var r = (sourceColor.r * proportion) + (blendColor.r * (1f - proportion));
        var g = (sourceColor.g * proportion) + (blendColor.g * (1f - proportion));
        var b = (sourceColor.b * proportion) + (blendColor.b * (1f - proportion));
        // Alpha is summed rather than mixed, then clamped, so a source alpha of 0.6 plus a blend
        // alpha of 0.7 yields 1.
        var a = Mathf.Clamp01(sourceColor.a + blendColor.a);
        return new Color(r, g, b, a);
    }
}
