/*
 * Turns clicks on entities that have a view, a ButtonComponent and a Unity Button into
 * PointerClickEvents on the ECS event system. Each entity that joins the group first announces
 * itself with a PointerAddedEvent carrying its ButtonComponent ID. After that, every click is
 * forwarded with the same ID, the raw pointer data and the GameObject of the view's first
 * transform as the sender.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSystem : SystemBehaviour
{
    #region Unity Methods

    IGroup buttons;
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        buttons = CreateGroup(typeof(ViewComponent), typeof(ButtonComponent), typeof(Button));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        buttons.OnAdd().Subscribe(entity =>
        {
            var viewComponent = entity.GetComponent<ViewComponent>();
            var buttonComponent = entity.GetComponent<ButtonComponent>();
            var button = entity.GetComponent<Button>();

            // The announcement is published once per entity, as it joins the group, before any
            // click can arrive.
            EventSystem.Publish(new PointerAddedEvent()
            {
                ID = buttonComponent.ID
            });

            // Clicks are dropped while this system's behaviour is inactive or disabled. The
            // subscription ends when either the system or the entity's view is disposed.
            button.OnPointerClickAsObservable().Where(_ => isActiveAndEnabled).Subscribe(eventData =>
            {
                EventSystem.Publish(new PointerClickEvent()
                {
                    ID = buttonComponent.ID,
                    EventData = eventData,
                    Sender = viewComponent.Transforms[0].gameObject
                });
            }).AddTo(Disposer).AddTo(viewComponent.Disposer);
        }).AddTo(Disposer);
    }

    #endregion
}
