// Stand-in for UniRx's ReactiveProperty<T> and its typed forms: keeps a value in a serialized field (so a copy
// keeps it), gives it to each new subscriber and then every change (an equal value is no change unless forced).
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        [UnityEngine.SerializeField] T value;
        [NonSerialized] Subject<T> changed;

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(this.value, value))
                    SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            changed?.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return (changed ??= new Subject<T>()).Subscribe(observer);
        }

        public void Dispose()
        {
            changed?.OnCompleted();
            changed = null;
        }
    }

    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool initialValue) : base(initialValue) { } }
    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int initialValue) : base(initialValue) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float initialValue) : base(initialValue) { } }
    [Serializable] public class StringReactiveProperty : ReactiveProperty<string> { public StringReactiveProperty() { } public StringReactiveProperty(string initialValue) : base(initialValue) { } }

    public static partial class Observable
    {
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            var property = new ReactiveProperty<T>();
            // Nothing keeps this subscription, so disposing the property leaves it running, unlike
            // UniRx's ReactiveProperty built on a source, which ends that subscription in Dispose.
            source.Subscribe(x => property.Value = x);
            return property;
        }
    }
}
