// Stand-in for the uPromise library (namespace uPromise): a deferred resolves its promise once; Then runs its step
// when the promise resolves and resolves when the promise that the step returns does. StartNew waits on engine time.
using System;
using DG.Tweening;

namespace uPromise
{
    public enum DeferredState { Idle, Resolved }

    public class Promise
    {
        bool resolved;
        Action pending;

        public Promise Then(Func<object, Promise> step)
        {
            var next = new Deferred();
            Done(() => step(null).Done(next.Resolve));
            return next.Promise;
        }

        internal void Done(Action action)
        {
            if (resolved) action();
            else pending += action;
        }

        internal void Resolve()
        {
            resolved = true;
            var run = pending;
            pending = null;
            run?.Invoke();
        }
    }

    public class Deferred
    {
        public Promise Promise { get; } = new Promise();
        public DeferredState State { get; private set; }

        public void Resolve()
        {
            if (State != DeferredState.Idle) return;
            State = DeferredState.Resolved;
            Promise.Resolve();
        }
    }

    public static class PromiseFactory
    {
        // Runs action and resolves after delay seconds of engine time (at once when delay is 0).
        public static Promise StartNew(Action action, float delay)
        {
            var deferred = new Deferred();
            Action run = () => { action(); deferred.Resolve(); };
            if (delay <= 0f) run();
            else DOTween.To(() => 0f, x => { }, 1f, delay).OnComplete(() => run()).Play();
            return deferred.Promise;
        }
    }
}
