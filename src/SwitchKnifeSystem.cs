/*
 * Links the knife, the cutting boards and the slicing drag target through the knife's Type. For
 * every pairing of an added knife entity with the latest camera entity, the knife starts at the
 * last type the player selected. Each type change switches on only the matching board, toggles the
 * Slice-tagged drag target and publishes a KnifeChangedEvent. Clicking a board, or finishing a
 * drag on it, selects that board's type. Leaving the idle Slice camera state resets the knife to
 * None.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class SwitchKnifeSystem : SystemBehaviour
{
    [Inject]
    public CameraEntities CameraEntities { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    IGroup CuttingBoardEntities;
    IGroup KnifeEntities;
    IGroup DragTapGroup;

    /// <summary>
    /// Kept on the system, so a newly paired knife starts with the player's last choice.
    /// </summary>
    public KnifeType PlayerSelectedKnife = KnifeType.None;
    /// <summary>
    /// Stays true until the knife's toggle has been switched on once during the current Slice
    /// visit. It is reset whenever the camera leaves that state.
    /// </summary>
    public bool FirstTime = true;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        CuttingBoardEntities = CreateGroup(typeof(CuttingBoardComponent), typeof(DragComponent), typeof(StageToggle));
        KnifeEntities = CreateGroup(typeof(KnifeComponent), typeof(StageToggle));
        DragTapGroup = CreateGroup(typeof(DragTapComponent), typeof(StageToggle), typeof(CameraTagComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // CombineLatest reruns this setup whenever either a knife or a camera is added, pairing it
        // with the latest of the other. The returned true is discarded, and the empty Subscribe
        // only keeps the pipeline running.
        KnifeEntities.OnAdd().CombineLatest(CameraEntities.OnAdd(), (knifeEntity, cameraEntity) => {
            var cameraComponent = cameraEntity.GetComponent<CameraComponent>();
            var knifeComponent = knifeEntity.GetComponent<KnifeComponent>();
            var stageToggle = knifeEntity.GetComponent<StageToggle>();

            // Collects the DragOutsideEnd subscriptions made in the idle Slice state, so they can
            // be dropped when the camera leaves it.
            var cuttingBoardDisposer = new CompositeDisposable();

            knifeComponent.Type.Value = PlayerSelectedKnife;
            knifeComponent.Type
                .DistinctUntilChanged()
                .Subscribe(type =>
                {
                    // The bread knife shares the chef's knife board. Selecting BreadKnife switches
                    // on the ChefsKnife board and switches every other board off.
                    var boardType = type == KnifeType.BreadKnife ? KnifeType.ChefsKnife : type;
                    CuttingBoardEntities.Entities
                        .ForEachRun(e =>
                    {
                        if (e.GetComponent<CuttingBoardComponent>().Type == boardType)
                        {
                            e.GetComponent<StageToggle>().IsOn = true;
                        }
                        else
                        {
                            e.GetComponent<StageToggle>().IsOn = false;
                        }
                    });
                    // Only the first drag-tap entity tagged Slice is toggled. It is on when no
                    // knife is held and off otherwise.
                    var t = DragTapGroup.Entities.Where(e => e.GetComponent<CameraTagComponent>().Tag == CameraTargetTag.Slice).FirstOrDefault();
                    if (t != null) {
                        if (type == KnifeType.None)
                        {
                            t.GetComponent<StageToggle>().IsOn = true;
                        }
                        else 
                        {
                            t.GetComponent<StageToggle>().IsOn = false;
                        }
                    }

                    EventSystem.Publish(new KnifeChangedEvent(type));
                })
                .AddTo(Disposer).AddTo(knifeComponent.Disposer);

            CuttingBoardEntities.OnAdd()
                .Subscribe(entity => {

                    var cuttingBoardComponent = entity.GetComponent<CuttingBoardComponent>();
                    var drag = entity.GetComponent<DragComponent>();

                    // Either a click that was not a drag, or the DragComponent's Dragging turning
                    // false, counts as picking this board.
                    Observable.Merge(
                        cuttingBoardComponent.OnPointerClickAsObservable().Where(e => !e.dragging).Select(_ => true),
                        drag.Dragging.DistinctUntilChanged().Where(b => !b).Select(_ => true))
                        .Subscribe(_ => {
                            PlayerSelectedKnife = cuttingBoardComponent.Type;
                            knifeComponent.Type.Value = PlayerSelectedKnife;
                        })
                        .AddTo(Disposer).AddTo(knifeComponent.Disposer).AddTo(cuttingBoardComponent.Disposer);
                })
                .AddTo(Disposer).AddTo(knifeComponent.Disposer);

            cameraComponent.State
                .DistinctUntilChanged()
                .Subscribe(s => {
                    // Each entry into the idle Slice state adds a listener. Releasing a drag while
                    // the inventory item is empty switches the knife's toggle on, either the first
                    // time or whenever no knife is chosen.
                    if (s == CameraState.Idle && cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Slice)
                    {
                        EventSystem.OnEvent<DragOutsideEnd>()
                            .Where(e => e.Inventory.GetComponent<InventoryComponent>().ItemPrefab.Value == null) 
                            .Subscribe(_ => {
                                if (FirstTime || knifeComponent.Type.Value == KnifeType.None)
                                {
                                    stageToggle.IsOn = true;
                                    FirstTime = false;
                                }
                            })
                            .AddTo(Disposer).AddTo(cameraComponent.Disposer).AddTo(cuttingBoardDisposer);
                    }
                    else 
                    {
                        // Any other state or target restores the default minimum cut volume and
                        // drops the knife back to None, which runs the type handler above. It also
                        // removes the idle-state listeners.
                        SliceUtilities.GlobalMinCutVolume = SliceUtilities.DefaultGlobalMinCutVolume;

                        knifeComponent.Type.Value = KnifeType.None;
                        cuttingBoardDisposer.Clear();

                        FirstTime = true;
                    }
                })
                .AddTo(Disposer).AddTo(cameraComponent.Disposer);
            
            return true;
        }).Subscribe().AddTo(Disposer);
    }

}
