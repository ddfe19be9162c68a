// Stand-in for UniRx's CompositeDisposable: disposes what it holds on Clear and on Dispose; an item
// added after Dispose is disposed at once.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> disposables = new List<IDisposable>();
        bool isDisposed;

        public CompositeDisposable(params IDisposable[] disposables)
        {
            this.disposables.AddRange(disposables);
        }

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

    public static partial class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
