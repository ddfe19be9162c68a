// Stand-in for UniRx's triggers of the engine's own messages (OnDestroy, OnEnable, OnDisable,
// OnBecameVisible, OnBecameInvisible, OnParticleCollision) and their xxxAsObservable() methods.
using System;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableDestroyTrigger : ObservableTriggerBase<Unit>
    {
        protected override void OnDestroy()
        {
            Raise(default);
            base.OnDestroy();
        }

        public IObservable<Unit> OnDestroyAsObservable() => Stream();
    }

    public class ObservableEnableTrigger : ObservableTriggerBase<Unit>
    {
        void OnEnable() => Raise(default);

        public IObservable<Unit> OnEnableAsObservable() => Stream();
    }

    public class ObservableDisableTrigger : ObservableTriggerBase<Unit>
    {
        void OnDisable() => Raise(default);

        public IObservable<Unit> OnDisableAsObservable() => Stream();
    }

    public class ObservableVisibleTrigger : ObservableTriggerBase<Unit>
    {
        void OnBecameVisible() => Raise(default);

        public IObservable<Unit> OnBecameVisibleAsObservable() => Stream();
    }

    public class ObservableInvisibleTrigger : ObservableTriggerBase<Unit>
    {
        void OnBecameInvisible() => Raise(default);

        public IObservable<Unit> OnBecameInvisibleAsObservable() => Stream();
    }

    public class ObservableParticleTrigger : ObservableTriggerBase<GameObject>
    {
        void OnParticleCollision(GameObject other) => Raise(other);

        public IObservable<GameObject> OnParticleCollisionAsObservable() => Stream();
    }
}

namespace UniRx
{
    public static partial class ObservableTriggerExtensions
    {
        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservableDestroyTrigger t) => t.OnDestroyAsObservable());

        public static IObservable<Unit> OnDestroyAsObservable(this Component component) => Trigger(component, (ObservableDestroyTrigger t) => t.OnDestroyAsObservable());

        public static IObservable<Unit> OnEnableAsObservable(this Component component) => Trigger(component, (ObservableEnableTrigger t) => t.OnEnableAsObservable());

        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservableEnableTrigger t) => t.OnEnableAsObservable());

        public static IObservable<Unit> OnDisableAsObservable(this Component component) => Trigger(component, (ObservableDisableTrigger t) => t.OnDisableAsObservable());

        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservableDisableTrigger t) => t.OnDisableAsObservable());

        public static IObservable<Unit> OnBecameVisibleAsObservable(this Component component) => Trigger(component, (ObservableVisibleTrigger t) => t.OnBecameVisibleAsObservable());

        public static IObservable<Unit> OnBecameInvisibleAsObservable(this Component component) => Trigger(component, (ObservableInvisibleTrigger t) => t.OnBecameInvisibleAsObservable());

        public static IObservable<GameObject> OnParticleCollisionAsObservable(this Component component) => Trigger(component, (ObservableParticleTrigger t) => t.OnParticleCollisionAsObservable());
    }
}
