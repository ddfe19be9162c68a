/*
 * Plays a click sound for every entity that has both a Unity Button and a ViewComponent.
 * Initialize builds the group, and OnEnable subscribes to entities as they join it. Each button
 * then publishes an AudioEvent named "uiClick" with PlayType.Play through the ECS event system
 * whenever it is pressed.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAudioSystem : SystemBehaviour
{
    #region Fields

    private IGroup Buttons;

    #endregion
    
    
    #region Public Methods
    
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // Group membership requires both component types, so the GetComponent calls in OnEnable
        // can rely on finding them.
        Buttons = CreateGroup(typeof(Button), typeof(ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Buttons.OnAdd().Subscribe(b =>
        {
            var button = b.GetComponent<Button>();
            var view = b.GetComponent<ViewComponent>();

            // This fires on pointer down, so the sound plays on press rather than after a
            // completed click. AddTo on both disposers ends the subscription when either the
            // system or the entity's view is disposed.
            button.OnPointerDownAsObservable().Subscribe(_ =>
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "uiClick",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.Play
                    }
                });
            }).AddTo(Disposer).AddTo(view.Disposer);
        }).AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
    
    #endregion
}
