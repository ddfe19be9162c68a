// Stand-in for Unity's coroutines and yield instructions (Coroutine, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction): resumed by EngineHost.Step
// at the points of the frame where Unity resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal string method;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object wait;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        // Runs the routine to its next yield; nested enumerators run at once, as in Unity.
        internal void Advance()
        {
            wait = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, owner); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is Coroutine c && c.done) continue;
                if (y is Coroutine child) child.waiters.Add(this);
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                wait = y;
                yieldFrame = Time.frameCount;
                return;
            }
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            EngineHost.coroutines.Remove(this);
            foreach (var w in waiters) if (!w.done) w.Advance();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
}
