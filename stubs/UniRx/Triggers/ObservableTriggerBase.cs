// Stand-in for UniRx's trigger components (UniRx.Triggers): a trigger is a component the
// xxxAsObservable() methods (in namespace UniRx, where the game's files reach them) add to the
// GameObject; it turns the engine message it receives into a stream, which completes when the
// trigger is destroyed.
using System;
using System.Reactive.Subjects;
using UniRx.Triggers;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        protected virtual void OnDestroy() => RaiseOnCompletedOnDestroy();

        protected abstract void RaiseOnCompletedOnDestroy();
    }

    // The one stream of a trigger (not a UniRx type).
    public abstract class ObservableTriggerBase<T> : ObservableTriggerBase
    {
        [NonSerialized] Subject<T> subject;

        protected IObservable<T> Stream() => subject ??= new Subject<T>();

        protected void Raise(T value) => subject?.OnNext(value);

        protected override void RaiseOnCompletedOnDestroy() => subject?.OnCompleted();
    }
}

namespace UniRx
{
    public static partial class ObservableTriggerExtensions
    {
        static IObservable<T> Trigger<TTrigger, T>(Component component, Func<TTrigger, IObservable<T>> stream) where TTrigger : Component
        {
            return Trigger(component == null ? null : component.gameObject, stream);
        }

        // The trigger of the GameObject, added on first use; a destroyed object has no stream.
        static IObservable<T> Trigger<TTrigger, T>(GameObject gameObject, Func<TTrigger, IObservable<T>> stream) where TTrigger : Component
        {
            if (gameObject == null)
                return Rx.Empty<T>();
            var trigger = gameObject.GetComponent<TTrigger>();
            return stream(trigger != null ? trigger : gameObject.AddComponent<TTrigger>());
        }
    }
}
