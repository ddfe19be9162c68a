// Stand-in for UniRx's physics triggers: components receiving the engine's OnTriggerEnter/Exit/Stay
// and OnCollisionEnter messages, and their xxxAsObservable() methods.
using System;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableTriggerEnterTrigger : ObservableTriggerBase<Collider>
    {
        void OnTriggerEnter(Collider other) => Raise(other);

        public IObservable<Collider> OnTriggerEnterAsObservable() => Stream();
    }

    public class ObservableTriggerExitTrigger : ObservableTriggerBase<Collider>
    {
        void OnTriggerExit(Collider other) => Raise(other);

        public IObservable<Collider> OnTriggerExitAsObservable() => Stream();
    }

    public class ObservableTriggerStayTrigger : ObservableTriggerBase<Collider>
    {
        void OnTriggerStay(Collider other) => Raise(other);

        public IObservable<Collider> OnTriggerStayAsObservable() => Stream();
    }

    public class ObservableCollisionEnterTrigger : ObservableTriggerBase<Collision>
    {
        void OnCollisionEnter(Collision collision) => Raise(collision);

        public IObservable<Collision> OnCollisionEnterAsObservable() => Stream();
    }
}

namespace UniRx
{
    public static partial class ObservableTriggerExtensions
    {
        public static IObservable<Collider> OnTriggerEnterAsObservable(this Component component) => Trigger(component, (ObservableTriggerEnterTrigger t) => t.OnTriggerEnterAsObservable());

        public static IObservable<Collider> OnTriggerExitAsObservable(this Component component) => Trigger(component, (ObservableTriggerExitTrigger t) => t.OnTriggerExitAsObservable());

        public static IObservable<Collider> OnTriggerStayAsObservable(this Component component) => Trigger(component, (ObservableTriggerStayTrigger t) => t.OnTriggerStayAsObservable());

        public static IObservable<Collision> OnCollisionEnterAsObservable(this Component component) => Trigger(component, (ObservableCollisionEnterTrigger t) => t.OnCollisionEnterAsObservable());

        public static IObservable<Collision> OnCollisionEnterAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservableCollisionEnterTrigger t) => t.OnCollisionEnterAsObservable());
    }
}
