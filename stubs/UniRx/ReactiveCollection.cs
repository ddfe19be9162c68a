// Stand-in for UniRx's ReactiveCollection<T> and ReactiveDictionary<TKey, TValue>: real collections;
// the collection streams its adds, removes and count changes. The dictionary's streams are not
// called by the game and are left out.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;

namespace UniRx
{
    public readonly record struct CollectionAddEvent<T>(int Index, T Value);

    public readonly record struct CollectionRemoveEvent<T>(int Index, T Value);

    /// <summary>
    /// Replacing an item through the indexer raises no stream here, and there is no move or reset
    /// stream, unlike UniRx's ReactiveCollection, which also has ObserveReplace, ObserveMove and
    /// ObserveReset.
    /// </summary>
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionAddEvent<T>> added;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> removed;
        [NonSerialized] Subject<int> countChanged;

        public ReactiveCollection()
        {
        }

        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection))
        {
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added?.OnNext(new CollectionAddEvent<T>(index, item));
            countChanged?.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            removed?.OnNext(new CollectionRemoveEvent<T>(index, item));
            countChanged?.OnNext(Count);
        }

        protected override void ClearItems()
        {
            var hadItems = Count > 0;
            base.ClearItems();
            if (hadItems)
                countChanged?.OnNext(0);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => added ??= new Subject<CollectionAddEvent<T>>();

        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => removed ??= new Subject<CollectionRemoveEvent<T>>();

        public IObservable<int> ObserveCountChanged() => countChanged ??= new Subject<int>();
    }

    public class ReactiveDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public static class ReactiveCollectionExtensions
    {
        public static ReactiveCollection<T> ToReactiveCollection<T>(this IEnumerable<T> source) => new ReactiveCollection<T>(source);
    }
}
