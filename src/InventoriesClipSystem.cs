/*
 * Hides fridge contents while the fridge is closed and clips their materials against a plane while
 * the camera moves to or away from the fridge. For every combination of camera, container and clip
 * entity, the renderers under each non-null target of the clip component are collected once. One
 * subscription toggles those renderers with the container's IsOpen; another compares consecutive
 * StageNavigationEvents, turning shader clipping on at the clip component's transform when a
 * fridge-related transition starts and off when the camera comes to rest.
 */
using UnityEngine;
using UniRx;
using System;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class InventoriesClipSystem : SystemBehaviour
{
    IGroup InventoriesContainerEntities;
    IGroup InventoriesClipEntities;

    [Inject]
    public CameraEntities CameraEntities { get; set; }

    /// <summary>
    /// Shader property names written to every material of the collected renderers.
    /// </summary>
    const string Position = "_Position";
    const string Bottom = "_Bottom"; // Float
    const string Normal = "_Normal";
    const string Clip = "_Clip";

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.InventoriesContainerEntities = CreateGroup(typeof(InventoriesContainerComponent));
        this.InventoriesClipEntities = CreateGroup(typeof(InventoriesClipComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        CameraEntities.OnAdd()
            .Subscribe(cameraEntity =>
            {
                var cameraComponent = cameraEntity.GetComponent<CameraComponent>();

                // The nesting creates subscriptions per camera, container and clip entity
                // combination, each tied to the disposers of all components involved, so disposing
                // any of them ends it.
                InventoriesContainerEntities.OnAdd()
                    .Subscribe(ContainerEntity =>
                    {
                        InventoriesContainerComponent containerComponent = ContainerEntity.GetComponent<InventoriesContainerComponent>();

                        InventoriesClipEntities.OnAdd()
                            .Subscribe(clipEntity =>
                            {
                                InventoriesClipComponent clipComponent = clipEntity.GetComponent<InventoriesClipComponent>();

                                //foreach target found in the clip, let's make it visible or invisible
                                foreach (var clip in clipComponent.Targets)
                                {
                                    if (clip == null) continue;

                                    // Passing true also collects renderers under inactive
                                    // children; the array is captured once, so renderers added
                                    // under the target later are not affected.
                                    var mrs = clip.GetComponentsInChildren<Renderer>(true);

                                    containerComponent.IsOpen
                                        .DistinctUntilChanged()
                                        .Subscribe(b =>
                                        {
                                            foreach (var mr in mrs) mr.enabled = b;
                                        })
                                        .AddTo(Disposer)
                                        .AddTo(cameraComponent.Disposer)
                                        .AddTo(containerComponent.Disposer)
                                        .AddTo(clipComponent.Disposer);

                                    EventSystem.OnEvent<StageNavigationEvent>()
                                        .Pairwise()
                                        .Subscribe(e =>
                                        {
                                            // The target test reduces to the current or previous
                                            // target being the fridge; moving from the fridge to
                                            // another target while Transitioning enables clipping,
                                            // while a move between two non-fridge targets changes
                                            // nothing.
                                            if ((e.Current.CameraState == CameraState.Transitioning &&
                                                (e.Current.CameraTargetTag == CameraTargetTag.Fridge ||
                                                (e.Previous.CameraTargetTag == CameraTargetTag.Fridge && e.Current.CameraTargetTag != CameraTargetTag.Fridge))))
                                            {
                                                //Called at the beginning of pose transition
                                                var pos = clipComponent.transform.position;
                                                // The clip plane passes through the clip component's
                                                // position with its up vector as normal; a position
                                                // (1, 2, 3) and up (0, 1, 0) become _Position (1, 2,
                                                // 3, 1) and _Normal (0, 1, 0, 0), the w value
                                                // marking a point versus a direction.
                                                var up = clipComponent.transform.up;
                                                foreach (var mr in mrs)
                                                {
                                                    // Renderer.materials gives each renderer its own
                                                    // material instances, so these values affect only
                                                    // the collected renderers and not other users of the
                                                    // shared materials.
                                                    foreach (var m in mr.materials)
                                                    {
                                                        m.SetFloat(Clip, 1f);
                                                        m.SetFloat(Bottom, 0.85f);
                                                        m.SetVector(Position, new Vector4(pos.x, pos.y, pos.z, 1f));
                                                        m.SetVector(Normal, new Vector4(up.x, up.y, up.z, 0f));
                                                    }
                                                }
                                            }
                                            else if (e.Current.CameraState == CameraState.Idle &&
                                                (e.Current.CameraTargetTag == CameraTargetTag.Fridge ||
                                                (e.Previous.CameraTargetTag == CameraTargetTag.Fridge && e.Current.CameraTargetTag != CameraTargetTag.Fridge)))
                                            {
                                                //Called at the end of pose transition
                                                
                                                //reset
                                                foreach (var mr in mrs)
                                                {
                                                    foreach (var m in mr.materials)
                                                    {
                                                        // Only _Clip is reset; _Bottom, _Position and
                                                        // _Normal keep their last values until the next
                                                        // transition overwrites them.
                                                        m.SetFloat(Clip, 0);
                                                    }
                                                }
                                            }
                                        })
                                        .AddTo(Disposer)
                                        .AddTo(cameraComponent.Disposer)
                                        .AddTo(clipComponent.Disposer)
                                        .AddTo(containerComponent.Disposer);
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(cameraComponent.Disposer)
                            .AddTo(containerComponent.Disposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(cameraComponent.Disposer);
            })
            .AddTo(Disposer);
    }
}
