// Stand-in for DOTween's DOTween and DOVirtual classes (DG.Tweening): tweens are made here and stepped each frame by a
// hidden updater (a MonoBehaviour made when the first tween is, kept across scene loads, made again after
// EngineHost.Reset, whose statics are cleared). A new tween plays from the next frame unless defaultAutoPlay says no.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        internal static readonly List<Tween> active = new List<Tween>();
        static DOTweenUpdater updater;

        static DOTween()
        {
            EngineHost.Resetting += () =>
            {
                active.Clear();
                defaultAutoPlay = AutoPlay.All;
                updater = null;
            };
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            To(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            To(getter, setter, endValue, duration, (a, b, t) => Mathf.RoundToInt(a + (b - a) * t));
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            To(getter, setter, endValue, duration, Vector2.LerpUnclamped);
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            To(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            To(getter, setter, endValue, duration, Color.LerpUnclamped);

        internal static Tweener To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) =>
            Play(new ValueTweener<T>(getter, setter, endValue, duration, lerp), AutoPlay.AutoPlayTweeners);

        public static Sequence Sequence() => Play(new Sequence(), AutoPlay.AutoPlaySequences);

        internal static T Play<T>(T t, AutoPlay kind) where T : Tween
        {
            if (updater == null)
            {
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<DOTweenUpdater>();
            }
            t.frame = Time.frameCount;
            t.playing = defaultAutoPlay == AutoPlay.All || defaultAutoPlay == kind;
            active.Add(t);
            return t;
        }

        // One frame of every playing tween that is not in a sequence and was not made this frame; a
        // tween that throws (its target is missing) is logged and killed, as DOTween's safe mode does.
        internal static void Step(float deltaTime)
        {
            foreach (var t in active.ToArray())
            {
                if (t.killed || !t.playing || t.frame == Time.frameCount) continue;
                try { t.Goto(t.position + deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.Kill(false); }
            }
            active.RemoveAll(t => t.killed || t.parent != null);
        }
    }

    sealed class DOTweenUpdater : MonoBehaviour
    {
        void Update() => DOTween.Step(Time.deltaTime);
    }

    public static class DOVirtual
    {
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType) =>
            from + (to - from) * EaseManager.Evaluate(easeType, lifetimePercentage);
    }
}
