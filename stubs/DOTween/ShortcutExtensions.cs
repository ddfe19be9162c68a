// Stand-in for DOTween's shortcut extensions on Transform (DG.Tweening): each tweens the transform's own values over
// the engine's frames; a punch or shake goes back to where it started; snapping is not done (the game passes false).
using System;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            On(target, DOTween.To(() => target.position, v => target.position = v, endValue, duration));
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            On(target, DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration));
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            On(target, DOTween.To(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration));
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            On(target, DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration));

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, false, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, true, endValue, duration, mode);
        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            On(target, DOTween.To(() => target.rotation, q => target.rotation = q, endValue, duration, Quaternion.SlerpUnclamped));
        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            On(target, DOTween.To(() => target.localRotation, q => target.localRotation = q, endValue, duration, Quaternion.SlerpUnclamped));

        // Fast turns the shortest way to the end angles, FastBeyond360 moves the angles themselves (whole turns count),
        // LocalAxisAdd adds the angles to the rotation the tween starts from.
        static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            Func<Quaternion> get = () => local ? target.localRotation : target.rotation;
            Action<Quaternion> set = q => { if (local) target.localRotation = q; else target.rotation = q; };
            if (mode == RotateMode.Fast)
                return On(target, DOTween.To(() => get(), q => set(q), Quaternion.Euler(endValue), duration, Quaternion.SlerpUnclamped));
            if (mode == RotateMode.FastBeyond360)
                return On(target, DOTween.To(() => get().eulerAngles, v => set(Quaternion.Euler(v)), endValue, duration));
            var start = Quaternion.identity;
            return Progress(target, duration, () => start = get(), e => set(start * Quaternion.Euler(endValue * e))).SetEase(Ease.OutQuad);
        }

        // Jumps numJumps times on the way from the position it starts at to endValue, jumpPower high.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var start = Vector3.zero;
            return DOTween.Sequence().Append(Progress(target, duration, () => start = target.position, e =>
            {
                var f = e * numJumps - Mathf.Floor(e * numJumps);
                target.position = Vector3.LerpUnclamped(start, endValue, e) + Vector3.up * (jumpPower * 4f * f * (1f - f));
            }));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var start = Vector3.zero;
            return Progress(target, duration, () => start = target.localScale, e =>
            {
                var wave = Mathf.Sin(e * vibrato * Mathf.PI) * (1f - e);
                target.localScale = start + punch * (wave < 0f ? wave * elasticity : wave);
            });
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Shake(target, duration, Vector3.one * strength, vibrato, fadeOut, false);
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            Shake(target, duration, strength, vibrato, fadeOut, true);

        // A new random offset (of the local position, or local angles) vibrato times over the shake, shrinking if fadeOut.
        static Tweener Shake(Transform target, float duration, Vector3 strength, int vibrato, bool fadeOut, bool rotation)
        {
            var startPosition = Vector3.zero;
            var startRotation = Quaternion.identity;
            var offset = Vector3.zero;
            var step = -1;
            return Progress(target, duration, () => { startPosition = target.localPosition; startRotation = target.localRotation; }, e =>
            {
                var k = Mathf.FloorToInt(e * vibrato);
                if (k != step) { step = k; offset = Vector3.Scale(UnityEngine.Random.insideUnitSphere, strength) * (fadeOut ? 1f - e : 1f); }
                if (e >= 1f) offset = Vector3.zero;
                if (rotation) target.localRotation = startRotation * Quaternion.Euler(offset);
                else target.localPosition = startPosition + offset;
            });
        }

        // Moves along the position it starts at and then the path's points, at one speed; each point reached (the start
        // is point 0) is told to OnWaypointChange.
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration)
        {
            Vector3[] points = null;
            float[] at = null;
            var reached = -1;
            Tweener tween = null;
            tween = Progress(target, duration, () =>
            {
                points = new[] { target.position }.Concat(path).ToArray();
                at = new float[points.Length];
                for (var i = 1; i < points.Length; i++) at[i] = at[i - 1] + Vector3.Distance(points[i - 1], points[i]);
            }, e =>
            {
                var last = at.Length - 1;
                var d = Mathf.Clamp01(e) * at[last];
                var i = 0;
                while (i < last - 1 && at[i + 1] <= d) i++;
                var length = last == 0 ? 0f : at[i + 1] - at[i];
                target.position = length > 0f ? Vector3.LerpUnclamped(points[i], points[i + 1], (d - at[i]) / length) : points[Math.Min(i + 1, last)];
                while (reached + 1 < points.Length && at[reached + 1] <= d) tween.onWaypointChange?.Invoke(++reached);
            }).SetEase(Ease.OutQuad);
            return tween;
        }

        internal static Tweener On(UnityEngine.Object target, Tweener t) { t.target = target; return t; }

        // A tween of the fraction 0..1 (linear unless eased later) that the shortcut turns into values itself.
        internal static Tweener Progress(UnityEngine.Object target, float duration, Action startup, Action<float> apply) =>
            On(target, DOTween.To(() => { startup(); return 0f; }, x => apply(x), 1f, duration).SetEase(Ease.Linear));
    }
}
