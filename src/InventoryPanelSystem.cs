/*
 * Opens and closes the inventory panel and its tray from camera movement, cooking events and
 * inventory contents. Once both toggles and a camera entity are available, CombineLatest runs a
 * setup body that wires five subscriptions, each tied to the system's Disposer and to the panel's
 * or tray's. The panel closes when a blender starts and opens when the camera settles idle on a
 * cooking station in Step2. The tray collapses when the inventory empties or heating starts, and
 * is re-evaluated on tool, cut, accept and undo events. Both open fully when blending or heating
 * completes, or at the fridge or trash bin.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine.UI;
using Zenject;

public class InventoryPanelSystem : SystemBehaviour
{
    [Inject]
    public CameraEntities CameraEntities { get; set; }

    [Inject]
    public InventoryEntities InventoryEntities { get; set; }

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    /// <summary>
    /// Streams for the two toggles, looked up in OnEnable by the paths InventoryPanel and
    /// InventoryPanel/Container.
    /// </summary>
    private IObservable<StageToggle> InventoryPanel;
    private IObservable<StageToggle> InventoryTray;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        InventoryPanel = StageToggleEntities.GetStageToggleAsync("InventoryPanel", true);
        InventoryTray = StageToggleEntities.GetStageToggleAsync("InventoryPanel/Container", true);

        // CombineLatest emits only after every source has emitted once, so nothing is wired until
        // both toggles exist and a camera entity is added. It reruns the body whenever any of the
        // three sources emits again, and each run wires another set of subscriptions.
        InventoryPanel
            .CombineLatest(InventoryTray, CameraEntities.OnAdd(), (panel, tray, camera) =>
            {
                var cameraComponent = camera.GetComponent<CameraComponent>();

                // When any blender starts blending, close the panel.
                EventSystem
                    .OnEvent<BlenderSpeedChangedAboveZeroEvent>()
                    .Skip(1)
                    .Select(_ => true)
                    .Subscribe(_ => panel.IsOn = false)
                    .AddTo(Disposer)
                    .AddTo(panel.Disposer);

                // Initial open when the camera arrives at a cooking station.
                cameraComponent.State
                    .DistinctUntilChanged()
                    .Select(s =>
                    {
                        var result = false;

                        // DistinctUntilChanged means only a change of state reopens the panel, not
                        // a repeated Idle value. For example, changing into Idle while targeting
                        // the Oven in Step2 yields true. Idle at the Fridge yields false and is
                        // dropped by the Where below.
                        if (StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2 
                            && s == CameraState.Idle)
                        {
                            switch (cameraComponent.CameraTarget.Value.Type)
                            {
                                case CameraTargetTag.Slice:
                                case CameraTargetTag.Oven:
                                case CameraTargetTag.Blender:
                                case CameraTargetTag.Barbecue:
                                case CameraTargetTag.Stove:
                                    result = true; 
                                    break;

                                default: break;
                            }
                        }

                        return result;
                    })
                    .Where(result => result == true)
                    .Subscribe(_ => panel.IsOn = true)
                    .AddTo(Disposer)
                    .AddTo(panel.Disposer);

                // Collapse out of the inventory.
                EventSystem.OnEvent<DragOutsideEnd>()
                    .Select(e =>
                    {
                        // At the slicing station only the inventory that ended the drag is
                        // checked. Elsewhere the tray collapses only when every inventory has no
                        // item prefab. Oven and barbecue heating starts always collapse it.
                        if (cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Slice)
                        {
                            return e.Inventory.GetComponent<InventoryComponent>().ItemPrefab.Value == null;
                        }

                        return InventoryEntities.Entities.All(ie =>
                        {
                            return ie.GetComponent<InventoryComponent>().ItemPrefab.Value == null;
                        });
                    })
                    .Merge(EventSystem.OnEvent<OvenHeatingStarted>().Select(_ => true))
                    .Merge(EventSystem.OnEvent<BBQHeatingStart>().Select(_ => true))
                    .Where(result => result == true)
                    .Subscribe(_ => tray.IsOn = false)
                    .AddTo(Disposer)
                    .AddTo(tray.Disposer);

                // Force inventory to update when a tool changes.
                EventSystem.OnEvent<CutToTheLimit>().Select(_ => false)
                    .Merge(EventSystem.OnEvent<AcceptButtonClicked>().Select(_ => false))
                    .Merge(EventSystem.OnEvent<BBQToolChanged>()
                        .Where(e => e.Target != null).Select(_ => true))
                    .Merge(EventSystem.OnEvent<OvenToolChangedEvent>()
                        .Where(e => e.Type != OvenToolType.None).Select(_ => true))
                    .Merge(EventSystem.OnEvent<CookerUnitChangedEvent>()
                        .Where(_ => StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2)
                        .Select(_ => true))
                    .Merge(EventSystem.OnEvent<UndoIngredientEvent>().Select(_ => false))
                    .Subscribe(force =>
                    {
                        // The branches are tested in order. The trash bin closes the tray. A
                        // forcing event (a tool or cooker change) opens it only while the camera
                        // is idle. Otherwise the tray stays open while any inventory holds an item
                        // container. Cut, accept and undo events never force, so they fall through
                        // to the container check.
                        if (cameraComponent.CameraTarget.Value.Type == CameraTargetTag.TrashBin)
                        {
                            tray.isOn.Value = false;
                        }
                        else if (force && cameraComponent.State.Value == CameraState.Idle)
                        {
                            tray.isOn.Value = true;
                        }
                        else if (InventoryEntities.Entities.Any(e =>
                            e.GetComponent<InventoryComponent>().ItemContainer.Value != null))
                        {
                            tray.isOn.Value = true;
                        }
                        else
                        {
                            tray.isOn.Value = false;
                        }
                    }).AddTo(Disposer)
                    .AddTo(tray.Disposer);

                // Final expansion when meal processing with those tools is done.
                EventSystem.OnEvent<BlenderToolChanged>().Select(_ =>
                            cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Blender)
                    .Merge(EventSystem.OnEvent<BlendCompleted>().Select(_ =>
                        cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Blender))
                    .Merge(EventSystem.OnEvent<BBQHeatingCompleted>().Select(_ => 
                        cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Barbecue))
                    .Merge(EventSystem.OnEvent<OvenHeatingCompleted>().Select(_ =>
                        cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Oven &&
                        StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2))
                    .Merge(cameraComponent.State.DistinctUntilChanged()
                        .Select(s =>
                        {
                            // Reaching Idle at the fridge or trash bin counts like a finished
                            // process. Any other state or target yields false and is filtered out
                            // below.
                            if (s == CameraState.Idle)
                            {
                                switch (cameraComponent.CameraTarget.Value.Type)
                                {
                                    case CameraTargetTag.Fridge:
                                    case CameraTargetTag.TrashBin:
                                        return true;
                                }
                            }

                            return false;
                        }))
                    .Where(result => result == true)
                    .Subscribe(_ =>
                    {
                        // Both toggles open together, so a tray collapsed earlier is shown again
                        // as well.
                        panel.IsOn = true;
                        tray.IsOn = true;
                    })
                    .AddTo(Disposer)
                    .AddTo(panel.Disposer)
                    .AddTo(tray.Disposer);

                // The returned value is not used; the empty Subscribe exists to start the
                // CombineLatest chain so the setup body runs.
                return true;
            })
            .Subscribe()
            .AddTo(Disposer);


    }
}
