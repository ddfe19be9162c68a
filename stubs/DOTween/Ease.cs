// Stand-in for DOTween's Ease enum and its easing functions (DG.Tweening, DG.Tweening.Core.Easing): each ease maps
// the elapsed fraction 0..1 of a tween to its eased fraction; Unset is the default ease, OutQuad.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Ease also has Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero and
    /// INTERNAL_Custom, which this stub lacks.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        /// <summary>
        /// DOTween's EaseManager.Evaluate takes elapsed time, duration, overshoot or amplitude and
        /// period, while this stub takes only the elapsed fraction and uses fixed constants in
        /// their place.
        /// </summary>
        public static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            if (ease == Ease.Linear) return t;
            int family = ((int)ease - (int)Ease.InSine) / 3, kind = ((int)ease - (int)Ease.InSine) % 3;
            if (kind == 0) return In(family, t);
            if (kind == 1) return 1f - In(family, 1f - t);
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        // The "In" form of each family, in the enum's order.
        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: case 2: case 3: case 4: return (float)Math.Pow(t, family + 1);
                case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case 7: return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * 2 * Math.PI / 0.3));
                case 8: return t * t * (2.70158f * t - 1.70158f);
                default: return 1f - BounceOut(1f - t);
            }
        }

        static float BounceOut(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5 / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }
}
