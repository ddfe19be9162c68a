// Stand-in for UniRx's time and frame operators: they run on the engine's frame clock through the
// hidden dispatcher (MainThreadDispatcher.cs), so stepping the engine's frames drives them. The
// time operators hand on to System.Reactive with the frame scheduler.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, Scheduler.MainThread);

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => Rx.Timer(dueTime, period, Scheduler.MainThread);

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period, IScheduler scheduler) => Rx.Timer(dueTime, period, scheduler);

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, Scheduler.MainThread);

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, Scheduler.MainThread);

        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Throttle(source, dueTime, Scheduler.MainThread);

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) => Rx.Buffer(source, timeSpan, Scheduler.MainThread);

        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Gate(source, () => Scheduler.MainThread.Now.ToUnixTimeMilliseconds(), (long)dueTime.TotalMilliseconds);
        }

        public static IObservable<T> ThrottleFirstFrame<T>(this IObservable<T> source, int frameCount) => Gate(source, () => Time.frameCount, frameCount);

        // Lets a value through, then drops the values that come before span more on the clock.
        static IObservable<T> Gate<T>(IObservable<T> source, Func<long> clock, long span)
        {
            return Rx.Defer(() =>
            {
                var open = long.MinValue;
                return Rx.Where(source, _ =>
                {
                    var now = clock();
                    if (now < open)
                        return false;
                    open = now + span;
                    return true;
                });
            });
        }

        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.ObserveOn(source, scheduler);

        // The engine runs everything on its one thread, so the values are already there.
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source;

        public static IObservable<long> EveryUpdate() => EveryPass(FramePass.Update);

        public static IObservable<long> EveryLateUpdate() => EveryPass(FramePass.LateUpdate);

        static IObservable<long> EveryPass(FramePass pass)
        {
            return Rx.Create<long>(observer =>
            {
                long count = 0;
                return MainThreadDispatcher.Register(pass, () => observer.OnNext(count++));
            });
        }

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Select(TimerFrame(1, frameCountType), _ => default(Unit));
        }

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(observer => MainThreadDispatcher.AfterFrames((FramePass)frameCountType, dueTimeFrameCount, () =>
            {
                observer.OnNext(0);
                observer.OnCompleted();
            }));
        }

        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(observer =>
            {
                var pending = new System.Reactive.Disposables.CompositeDisposable();
                void Later(Action action)
                {
                    IDisposable work = null;
                    work = MainThreadDispatcher.AfterFrames((FramePass)frameCountType, frameCount, () =>
                    {
                        pending.Remove(work);
                        action();
                    });
                    pending.Add(work);
                }
                pending.Add(source.Subscribe(x => Later(() => observer.OnNext(x)), observer.OnError, () => Later(observer.OnCompleted)));
                return pending;
            });
        }

        // The latest value goes out once frameCount frames have passed without another.
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount)
        {
            return Rx.Create<T>(observer =>
            {
                var pending = new SerialDisposable();
                // A value still held when the source completes is not sent here, unlike UniRx's
                // ThrottleFrame, which sends it just before OnCompleted.
                var subscription = source.Subscribe(x => pending.Disposable = MainThreadDispatcher.AfterFrames(FramePass.Update, frameCount, () => observer.OnNext(x)), observer.OnError, observer.OnCompleted);
                return StableCompositeDisposable.Create(subscription, pending);
            });
        }

        // Without arguments, the values of a frame go out together at the end of that frame.
        public static IObservable<IList<T>> BatchFrame<T>(this IObservable<T> source) => BatchFrame(source, 0, FrameCountType.EndOfFrame);

        public static IObservable<IList<T>> BatchFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType)
        {
            return Rx.Create<IList<T>>(observer =>
            {
                List<T> batch = null;
                var pending = new SerialDisposable();
                var subscription = source.Subscribe(x =>
                {
                    if (batch == null)
                    {
                        batch = new List<T>();
                        pending.Disposable = MainThreadDispatcher.AfterFrames((FramePass)frameCountType, frameCount, () =>
                        {
                            var values = batch;
                            batch = null;
                            observer.OnNext(values);
                        });
                    }
                    batch.Add(x);
                }, observer.OnError, observer.OnCompleted);
                return StableCompositeDisposable.Create(subscription, pending);
            });
        }

        // Polls the value in each Update pass and sends it when it changes, starting with the value
        // it has now; it completes when the source is a destroyed engine object.
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector) where TSource : class
        {
            return Rx.Create<TProperty>(observer =>
            {
                var last = propertySelector(source);
                observer.OnNext(last);
                IDisposable work = null;
                work = MainThreadDispatcher.Register(FramePass.Update, () =>
                {
                    if (source is UnityEngine.Object o && o == null)
                    {
                        work.Dispose();
                        observer.OnCompleted();
                        return;
                    }
                    var value = propertySelector(source);
                    if (EqualityComparer<TProperty>.Default.Equals(last, value))
                        return;
                    last = value;
                    observer.OnNext(value);
                });
                return work;
            });
        }
    }
}
