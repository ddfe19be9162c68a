// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening, DG.Tweening.Core): a tween moves its value over
// the engine's frames from the value read when it starts (after its delay) to its end value; a sequence drives the
// tweens put in it on its own timeline. Start, update, complete and kill callbacks fire once each, when time says so.
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum AutoPlay { None, AutoPlaySequences, AutoPlayTweeners, All }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal float delay, position;
        internal Ease ease = Ease.OutQuad;
        internal bool playing, started, completed, killed;
        internal Sequence parent;
        internal object target;
        internal int frame;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;
        internal TweenCallback<int> onWaypointChange;

        internal abstract float Duration { get; }
        internal float Full => delay + Duration;
        internal virtual void Startup() { }
        internal abstract void Apply(float elapsed);

        // Moves the tween to time p of its own timeline (its delay first), firing each callback when it is due.
        internal void Goto(float p)
        {
            if (killed || completed && p >= Full) return;
            if (target is UnityEngine.Object o && o == null) { killed = true; playing = false; return; }
            position = System.Math.Min(System.Math.Max(p, 0f), Full);
            if (position < delay) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
                if (killed) return;
            }
            Apply(position - delay);
            onUpdate?.Invoke();
            if (position < Full || completed || killed) return;
            completed = true;
            playing = false;
            onComplete?.Invoke();
            if (parent == null) Kill(false);
        }

        internal void Kill(bool complete)
        {
            if (killed) return;
            if (complete) Goto(Full);
            if (killed) return;
            killed = true;
            playing = false;
            if (this is Sequence s) foreach (var item in s.items) item.tween.Kill(false);
            onKill?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        internal float duration;
        internal override float Duration => duration;
        internal override void Apply(float elapsed) => Set(EaseManager.Evaluate(ease, duration > 0f ? elapsed / duration : 1f));
        internal abstract void Set(float eased);
    }

    // A value read by a getter at start and moved to the end value through a setter.
    sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly System.Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, System.Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup() => start = getter();
        internal override void Set(float eased) => setter(lerp(start, end, eased));
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween)> items = new List<(float at, Tween tween)>();
        float lastAt;

        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration => items.Count == 0 ? 0f : items.Max(i => i.at + i.tween.Full);

        internal Sequence Add(float at, Tween t)
        {
            DOTween.active.Remove(t);
            t.parent = this;
            items.Add((at, t));
            lastAt = at;
            return this;
        }

        public Sequence Append(Tween t) => Add(Duration, t);
        public Sequence Join(Tween t) => Add(lastAt, t);

        internal override void Apply(float elapsed)
        {
            var d = Duration;
            var s = ease == Ease.Linear ? elapsed : d > 0f ? d * EaseManager.Evaluate(ease, elapsed / d) : 0f;
            foreach (var item in items.OrderBy(i => i.at).ToList())
            {
                if (killed) return;
                if (s >= item.at) item.tween.Goto(s - item.at);
            }
        }
    }
}
