// Stand-in for UniRx's CompositeDisposable, SerialDisposable and AddTo: the container disposes what it holds on Clear
// and on Dispose (an item added after Dispose is disposed at once); AddTo an engine object disposes
// when the GameObject is destroyed (through its ObservableDestroyTrigger), or at once if it is gone.
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public sealed class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> disposables = new List<IDisposable>();
        bool isDisposed;

        public void Add(IDisposable item)
        {
            if (isDisposed)
                item.Dispose();
            else
                disposables.Add(item);
        }

        public void Clear()
        {
            var items = disposables.ToArray();
            disposables.Clear();
            foreach (var item in items)
                item.Dispose();
        }

        public void Dispose()
        {
            isDisposed = true;
            Clear();
        }
    }

    // Holds one disposable at a time: setting another disposes the one before.
    public sealed class SerialDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.SerialDisposable inner = new System.Reactive.Disposables.SerialDisposable();

        public IDisposable Disposable
        {
            get { return inner.Disposable; }
            set { inner.Disposable = value; }
        }

        public void Dispose() => inner.Dispose();
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, params CompositeDisposable[] containers) where T : IDisposable
        {
            foreach (var container in containers)
                container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
                disposable.Dispose();
            else
                gameObject.OnDestroyAsObservable().Subscribe(_ => disposable.Dispose());
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable => disposable.AddTo(component == null ? null : component.gameObject);
    }
}
