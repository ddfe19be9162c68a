// Stand-in for UniRx's pointer and drag triggers: components implementing the EventSystems handler
// interfaces, so ExecuteEvents reaches them as it reaches any handler, and their xxxAsObservable()
// methods.
using System;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservablePointerClickTrigger : ObservableTriggerBase<PointerEventData>, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnPointerClickAsObservable() => Stream();
    }

    public class ObservablePointerDownTrigger : ObservableTriggerBase<PointerEventData>, IPointerDownHandler
    {
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnPointerDownAsObservable() => Stream();
    }

    public class ObservablePointerUpTrigger : ObservableTriggerBase<PointerEventData>, IPointerUpHandler
    {
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnPointerUpAsObservable() => Stream();
    }

    public class ObservablePointerEnterTrigger : ObservableTriggerBase<PointerEventData>, IPointerEnterHandler
    {
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnPointerEnterAsObservable() => Stream();
    }

    public class ObservablePointerExitTrigger : ObservableTriggerBase<PointerEventData>, IPointerExitHandler
    {
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnPointerExitAsObservable() => Stream();
    }

    public class ObservableBeginDragTrigger : ObservableTriggerBase<PointerEventData>, IBeginDragHandler
    {
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnBeginDragAsObservable() => Stream();
    }

    public class ObservableDragTrigger : ObservableTriggerBase<PointerEventData>, IDragHandler
    {
        void IDragHandler.OnDrag(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnDragAsObservable() => Stream();
    }

    public class ObservableEndDragTrigger : ObservableTriggerBase<PointerEventData>, IEndDragHandler
    {
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) => Raise(eventData);

        public IObservable<PointerEventData> OnEndDragAsObservable() => Stream();
    }
}

namespace UniRx
{
    public static partial class ObservableTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerClickAsObservable(this Component component) => Trigger(component, (ObservablePointerClickTrigger t) => t.OnPointerClickAsObservable());

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservablePointerClickTrigger t) => t.OnPointerClickAsObservable());

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component) => Trigger(component, (ObservablePointerDownTrigger t) => t.OnPointerDownAsObservable());

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservablePointerDownTrigger t) => t.OnPointerDownAsObservable());

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component) => Trigger(component, (ObservablePointerUpTrigger t) => t.OnPointerUpAsObservable());

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservablePointerUpTrigger t) => t.OnPointerUpAsObservable());

        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this Component component) => Trigger(component, (ObservablePointerEnterTrigger t) => t.OnPointerEnterAsObservable());

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this Component component) => Trigger(component, (ObservablePointerExitTrigger t) => t.OnPointerExitAsObservable());

        public static IObservable<PointerEventData> OnBeginDragAsObservable(this Component component) => Trigger(component, (ObservableBeginDragTrigger t) => t.OnBeginDragAsObservable());

        public static IObservable<PointerEventData> OnDragAsObservable(this Component component) => Trigger(component, (ObservableDragTrigger t) => t.OnDragAsObservable());

        public static IObservable<PointerEventData> OnDragAsObservable(this GameObject gameObject) => Trigger(gameObject, (ObservableDragTrigger t) => t.OnDragAsObservable());

        public static IObservable<PointerEventData> OnEndDragAsObservable(this Component component) => Trigger(component, (ObservableEndDragTrigger t) => t.OnEndDragAsObservable());
    }
}
