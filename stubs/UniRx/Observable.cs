// Stand-in for UniRx's Observable operators: each operator the game calls, handed on to
// System.Reactive (the game imports only UniRx, so the extension methods live here).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // The optional parameters make System.Reactive's own Subscribe (in namespace System) the
        // better match where a file also says `using System;`, so the call is not ambiguous.
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext = null, Action<Exception> onError = null, Action onCompleted = null)
        {
            return ObservableExtensions.Subscribe(source, onNext ?? (_ => { }), onError ?? (e => ExceptionDispatchInfo.Throw(e)), onCompleted ?? (() => { }));
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => Rx.Select(source, selector);

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector) => Rx.SelectMany(source, selector);

        public static IObservable<TOther> SelectMany<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.SelectMany(source, other);

        public static IObservable<TResult> SelectMany<T, TCollection, TResult>(this IObservable<T> source, Func<T, IObservable<TCollection>> collectionSelector, Func<T, TCollection, TResult> resultSelector)
        {
            return Rx.SelectMany(source, collectionSelector, resultSelector);
        }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others)
        {
            var sources = new IObservable<T>[others.Length + 1];
            sources[0] = first;
            others.CopyTo(sources, 1);
            return Rx.Merge(sources);
        }

        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) => Rx.Merge(sources);

        public static IObservable<TResult> CombineLatest<T1, T2, TResult>(this IObservable<T1> first, IObservable<T2> second, Func<T1, T2, TResult> selector)
        {
            return Rx.CombineLatest(first, second, selector);
        }

        public static IObservable<TResult> CombineLatest<T1, T2, T3, TResult>(this IObservable<T1> first, IObservable<T2> second, IObservable<T3> third, Func<T1, T2, T3, TResult> selector)
        {
            return Rx.CombineLatest(first, second, third, selector);
        }

        public static IObservable<TResult> CombineLatest<T1, T2, T3, T4, TResult>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, Func<T1, T2, T3, T4, TResult> selector)
        {
            return Rx.CombineLatest(s1, s2, s3, s4, selector);
        }

        public static IObservable<TResult> CombineLatest<T1, T2, T3, T4, T5, TResult>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, IObservable<T5> s5, Func<T1, T2, T3, T4, T5, TResult> selector)
        {
            return Rx.CombineLatest(s1, s2, s3, s4, s5, selector);
        }

        public static IObservable<TResult> CombineLatest<T1, T2, T3, T4, T5, T6, TResult>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, IObservable<T5> s5, IObservable<T6> s6, Func<T1, T2, T3, T4, T5, T6, TResult> selector)
        {
            return Rx.CombineLatest(s1, s2, s3, s4, s5, s6, selector);
        }

        public static IObservable<TResult> CombineLatest<T1, T2, T3, T4, T5, T6, T7, TResult>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, IObservable<T5> s5, IObservable<T6> s6, IObservable<T7> s7, Func<T1, T2, T3, T4, T5, T6, T7, TResult> selector)
        {
            return Rx.CombineLatest(s1, s2, s3, s4, s5, s6, s7, selector);
        }

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);

        /// <summary>
        /// This returns System.Reactive's IConnectableObservable, not the IConnectableObservable
        /// that UniRx defines.
        /// </summary>
        public static System.Reactive.Subjects.IConnectableObservable<T> Replay<T>(this IObservable<T> source) => Rx.Replay(source);

        public static System.Reactive.Subjects.IConnectableObservable<T> Replay<T>(this IObservable<T> source, int bufferSize) => Rx.Replay(source, bufferSize);

        public static IObservable<T> StartWith<T>(this IObservable<T> source, params T[] values) => Rx.StartWith(source, values);

        public static IObservable<T> StartWith<T>(this IObservable<T> source, IEnumerable<T> values) => Rx.StartWith(source, values);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.SkipWhile(source, predicate);

        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);

        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source) => Rx.FirstOrDefaultAsync(source);

        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
        {
            return Rx.Select(Rx.Where(Rx.Buffer(source, 2, 1), b => b.Count == 2), b => new Pair<T>(b[0], b[1]));
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => default(Unit));

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);

        // onCancel runs when the subscription is disposed before the stream has ended.
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Rx.Create<T>(observer =>
            {
                var ended = false;
                var subscription = source.Subscribe(observer.OnNext, e => { ended = true; observer.OnError(e); }, () => { ended = true; observer.OnCompleted(); });
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    subscription.Dispose();
                    if (!ended)
                        onCancel();
                });
            });
        }
    }
}
