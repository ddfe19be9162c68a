// Stand-in for UniRx's main-thread dispatcher and schedulers: a hidden MonoBehaviour, made on first
// use, kept across scene loads and made again after EngineHost.Reset, runs the frame and time
// operators in the engine's frame passes. Work due at an engine time runs on the first frame whose
// Time.time reaches it (times are compared to the millisecond, so the float frame clock's rounding
// does not make a timer a frame late).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    public enum FrameCountType
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }

    // The frame passes the dispatcher runs work in; the first three match FrameCountType.
    enum FramePass
    {
        Update,
        FixedUpdate,
        EndOfFrame,
        LateUpdate
    }

    sealed class MainThreadDispatcher : MonoBehaviour
    {
        sealed class Work : IDisposable
        {
            public List<Work> pass;
            public Action tick;

            public void Dispose()
            {
                pass.Remove(this);
                tick = null;
            }
        }

        static MainThreadDispatcher instance;
        static readonly List<Work>[] passes = { new List<Work>(), new List<Work>(), new List<Work>(), new List<Work>() };

        static MainThreadDispatcher()
        {
            EngineHost.Resetting += () =>
            {
                instance = null;
                foreach (var pass in passes)
                    pass.Clear();
            };
        }

        // Runs tick in each coming frame pass of the kind until the result is disposed.
        public static IDisposable Register(FramePass pass, Action tick)
        {
            if (instance == null)
            {
                var gameObject = new GameObject("MainThreadDispatcher");
                DontDestroyOnLoad(gameObject);
                instance = gameObject.AddComponent<MainThreadDispatcher>();
            }
            var work = new Work { pass = passes[(int)pass], tick = tick };
            work.pass.Add(work);
            return work;
        }

        // Runs action once, in the first pass of the kind in which due() holds.
        public static IDisposable When(FramePass pass, Func<bool> due, Action action)
        {
            IDisposable work = null;
            work = Register(pass, () =>
            {
                if (!due())
                    return;
                work.Dispose();
                action();
            });
            return work;
        }

        // Runs action once, in the first pass of the kind that comes frames frames after this one.
        public static IDisposable AfterFrames(FramePass pass, int frames, Action action)
        {
            var due = Time.frameCount + frames;
            return When(pass, () => Time.frameCount >= due, action);
        }

        void Start() => StartCoroutine(EndOfFrames());

        void Update() => Run(FramePass.Update);

        void FixedUpdate() => Run(FramePass.FixedUpdate);

        void LateUpdate() => Run(FramePass.LateUpdate);

        IEnumerator EndOfFrames()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                Run(FramePass.EndOfFrame);
            }
        }

        // Work added while a pass runs waits for the next pass; an exception is logged and the
        // rest of the pass goes on.
        static void Run(FramePass pass)
        {
            foreach (var work in passes[(int)pass].ToArray())
            {
                try
                {
                    work.tick?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    // Runs scheduled work in one frame pass, on the engine clock.
    sealed class FrameScheduler : IScheduler
    {
        readonly FramePass pass;

        public FrameScheduler(FramePass pass)
        {
            this.pass = pass;
        }

        public DateTimeOffset Now => DateTimeOffset.UnixEpoch.AddMilliseconds(Math.Round(Time.time * 1000.0));

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Schedule(state, dueTime - Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var due = Now + dueTime;
            var inner = new SingleAssignmentDisposable();
            var work = MainThreadDispatcher.When(pass, () => Now >= due, () => inner.Disposable = action(this, state));
            return StableCompositeDisposable.Create(work, inner);
        }
    }

    public static class Scheduler
    {
        public static readonly IScheduler MainThread = new FrameScheduler(FramePass.Update);
        public static readonly IScheduler MainThreadFixedUpdate = new FrameScheduler(FramePass.FixedUpdate);
        public static readonly IScheduler MainThreadEndOfFrame = new FrameScheduler(FramePass.EndOfFrame);
    }
}
