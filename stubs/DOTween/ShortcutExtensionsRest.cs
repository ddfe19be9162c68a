// Stand-in for DOTween's shortcut extensions on Camera, Material and UI Image (DG.Tweening): each tweens the value
// the component keeps (field of view, colour, alpha) over the engine's frames.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsRest
    {
        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.To(() => target.fieldOfView, v => target.fieldOfView = v, endValue, duration));
        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.To(() => target.color, c => target.color = c, endValue, duration));
        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.To(() => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration));
    }
}
