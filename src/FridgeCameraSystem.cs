/*
 * Drives the camera of each added fridge camera entity: it is enabled only while the entity's
 * stage toggle is on, and each ReadyToOrderEvent snaps it to the portrait anchor of the most
 * recently streamed customer.
 */
using UnityEngine;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class FridgeCameraSystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem;

    IGroup fridgeCameraEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.fridgeCameraEntities = CreateGroup(typeof(FridgeCameraComponent), typeof(StageToggle), typeof(Camera));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        this.fridgeCameraEntities.OnAdd()
            .Subscribe(entity =>
            {
                var stageToggle = entity.GetComponent<StageToggle>();
                var camera = entity.GetComponent<Camera>();

                // Shared by the subscriptions below: the customer stream writes the latest anchor
                // and the event handler reads it; it stays null until a customer arrives, and the
                // Where filter ignores ReadyToOrderEvents until then.
                Transform characterAnchor = null;

                stageToggle.isOn.DistinctUntilChanged()
                    .Subscribe(isOn => 
                    {
                        camera.enabled = isOn;
                    })
                    .AddTo(Disposer)
                    .AddTo(stageToggle.Disposer);

                StreamSystem.CustomerStream.DistinctUntilChanged().Subscribe(e =>
                {
                    characterAnchor = e.GetComponent<CustomerComponent>().PortraitCameraAnchor;
                })
                .AddTo(Disposer)
                .AddTo(stageToggle.Disposer);

                EventSystem.OnEvent<ReadyToOrderEvent>()
                    .Where(_ => characterAnchor != null)
                    .Subscribe(e =>
                    {
                        // Position and rotation are copied as the anchor stands when the event
                        // fires, not when the customer arrived.
                        camera.transform.position = characterAnchor.position;
                        camera.transform.rotation = characterAnchor.rotation;
                    })
                    .AddTo(stageToggle.Disposer)
                    .AddTo(Disposer);
            })
            .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
