/*
 * Drives the open-kitchen panels and the back-panel toggle from camera state,
 * ingredient-processing events and panel taps. Once the first camera entity appears, it follows
 * that camera's state to show or hide the back panel during Step2, then wires everything else in
 * DependenciesLoaded. Heating changes and slicing, blending and trash events are merged into one
 * stream that opens each panel's StageToggle. Turning a panel's own toggle on blocks input, waits
 * until the inventory pieces' views are inactive, moves the camera to the panel's target, and
 * unblocks input once the camera is idle. IsReady is shared across these chains to mute heating
 * updates and pointer-up unblocking while that move is pending.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class OpenKitchenSystem : SystemBehaviour
{
    /// <summary>
    /// Injects
    /// </summary>
    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    [Inject]
    public CameraEntities Cameras { get; set; }
    [Inject]
    public InventoryEntities InventoryEntities { get; set; }
    [Inject]
    private StreamSystem StreamSystem { get; set; }

    /// <summary>
    /// Shown only while the camera is idle on a target other than the oven or fridge during Step2,
    /// and hidden by every processing event.
    /// </summary>
    public StageToggle BackPanelToggle;

    private CameraComponent MainCamera;

    private IGroup HeatableEntities;
    private IGroup OpenKitchenPanelEntities;

    /// <summary>
    /// False from the moment a panel toggle turns on until the camera is given that panel's target;
    /// while it is false, heating changes are ignored and pointer-up does not release the input
    /// blocker.
    /// </summary>
    bool IsReady = true;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        HeatableEntities = CreateGroup(typeof(HeatableComponent));
        OpenKitchenPanelEntities = CreateGroup(typeof(OpenKitchenPanelComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Only the first camera entity added is used, and MainCamera stays null until then, so
        // everything that reads it is set up afterwards in DependenciesLoaded.
        Cameras.OnAdd()
            .First()
            .Subscribe(entity =>
            {
                MainCamera = entity.GetComponent<CameraComponent>();

                // Repeated reports of the same state do nothing, and outside Step2 the back panel
                // is left as it is. Subscriptions here and below are added to several disposers,
                // so each ends when the system or any listed owner is disposed.
                MainCamera.State
                    .DistinctUntilChanged()
                    .Where(_ => StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2)
                    .Subscribe(state =>
                    {
                        if (state == CameraState.Idle)
                        {
                            if (MainCamera.CameraTarget.Value.Type == CameraTargetTag.Oven ||
                                MainCamera.CameraTarget.Value.Type == CameraTargetTag.Fridge)
                            {
                                BackPanelToggle.IsOn = false;
                            }
                            else
                            {
                                BackPanelToggle.IsOn = true;
                            }
                        }
                        else
                        {
                            BackPanelToggle.IsOn = false;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(MainCamera.Disposer);

                DependenciesLoaded();
            })
            .AddTo(Disposer);
    }

    private void DependenciesLoaded()
    {
        BackPanelToggle.IsOn = false;

        // Holds the last heating flag; a reactive property notifies only on a new value, which is
        // why the oven handler below forces notification.
        BoolReactiveProperty onIngredientHeated = new BoolReactiveProperty();
        // Skip(1) drops the current value the property replays to each new subscriber, so a
        // subscriber does not receive a stale heating flag. Slicing, blender mush, a blend with
        // Capacity above zero, and trash-bin events each emit true, while heating changes pass
        // their own value, so heating stopping emits false.
        System.IObservable<bool> onIngredientChanged =
            onIngredientHeated
                .Skip(1)
                .Select(b => b).Merge(
                    EventSystem.OnEvent<IngredientSliced>().Select(_ => true))
                .Merge(
                    EventSystem.OnEvent<BlenderMushAdded>().Select(_ => true))
                .Merge(
                    EventSystem.OnEvent<BlendCompleted>().Where(b => b.Capacity > 0).Select(_ => true))
                .Merge(
                    EventSystem.OnEvent<AddToTrashBin>().Select(_ => true))
            ;

        OpenKitchenPanelEntities.OnAdd()
            .Subscribe(openKitchenPanelEntity =>
            {
                // Heatable subscriptions are created inside each panel's add handler, so they
                // start only once a panel entity has been added.
                HeatableEntities.OnAdd()
                    .Subscribe(entity =>
                    {
                        var heatableComponent = entity.GetComponent<HeatableComponent>();
                        // A heating change is forwarded only when no camera move is pending, the
                        // camera is idle and not aimed at the oven, and the heatable's object is
                        // active.
                        heatableComponent.Heating
                            .DistinctUntilChanged()
                            .Where(_ => IsReady && MainCamera.CameraTarget.Value.Type != CameraTargetTag.Oven &&
                                        heatableComponent.gameObject.activeSelf &&
                                        MainCamera.State.Value == CameraState.Idle)
                            .Subscribe(isHeating =>
                            {
                                onIngredientHeated.Value = isHeating;
                            })
                            .AddTo(Disposer)
                            .AddTo(MainCamera.Disposer)
                            .AddTo(heatableComponent.Disposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(MainCamera.Disposer);

                // Forced notification lets two oven completions in a row both reach the stream
                // even when the flag is unchanged; the value is true only for a non-null,
                // non-empty Items, so an empty array gives false.
                EventSystem.OnEvent<OvenHeatingCompleted>()
                    .Subscribe(e => onIngredientHeated.SetValueAndForceNotify(
                        e.Items != null && e.Items.Length > 0))
                    .AddTo(Disposer)
                    .AddTo(MainCamera.Disposer);
            })
            .AddTo(Disposer);

        OpenKitchenPanelEntities.OnAdd()
            .Subscribe(entity =>
            {
                var openKitchenPanel = entity.GetComponent<OpenKitchenPanelComponent>();
                var toggle = entity.GetComponent<StageToggle>();

                // Only Step1 and Step2 react. Every emission hides the back panel and publishes
                // ItemProcessedEvent, but only true opens this panel's StageToggle; a false from
                // heating stopping does not.
                onIngredientChanged
                    .Where(_ =>
                        StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step1 ||
                        StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2)
                    .Subscribe(processCompleted =>
                    {
                        BackPanelToggle.IsOn = false;

                        EventSystem.Publish(new ItemProcessedEvent());

                        if (processCompleted)
                        {
                            toggle.IsOn = true;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(toggle.Disposer)
                    .AddTo(BackPanelToggle.Disposer);

                // A click opens the panel toggle only when exactly one touch is active, so clicks
                // with zero or several touches are ignored.
                openKitchenPanel.Toggle.OnPointerClickAsObservable()
                    .Where(_ => Input.touchCount == 1)
                    .Subscribe(_ => openKitchenPanel.Toggle.IsOn = true)
                    .AddTo(Disposer)
                    .AddTo(openKitchenPanel.Disposer);

                openKitchenPanel.Toggle.OnPointerDownAsObservable()
                    .Subscribe(_ => openKitchenPanel.InputBlocker.enabled = true)
                    .AddTo(Disposer)
                    .AddTo(openKitchenPanel.Disposer);

                // Pressing always raises the blocker, but releasing lowers it only when IsReady is
                // true, so a release during a pending camera move leaves it raised until the
                // camera goes idle.
                openKitchenPanel.Toggle.OnPointerUpAsObservable()
                    .Where(_ => IsReady)
                    .Subscribe(_ => openKitchenPanel.InputBlocker.enabled = false)
                    .AddTo(Disposer)
                    .AddTo(openKitchenPanel.Disposer);

                // Only off-to-on transitions start the sequence; the NextFrame step below sets
                // both toggles back to false so that the next tap can pass DistinctUntilChanged
                // again.
                openKitchenPanel.Toggle.isOn
                    .DistinctUntilChanged()
                    .Where(b => b)
                    .Subscribe(_ =>
                    {
                        IsReady = false;
                        EventSystem.Publish(new AcceptButtonClicked());

                        openKitchenPanel.InputBlocker.enabled = true;

                        // Snapshots every piece held in any inventory container at the moment the
                        // toggle opens, so pieces added later are not waited for.
                        var pieces =
                            InventoryEntities.Entities
                                .Select(e => e.GetComponent<InventoryComponent>())
                                .Where(i => i.ItemContainer.Value != null)
                                .SelectMany(i => i.ItemContainer.Value.Pieces).ToArray();

                        // Polls every frame until every snapshotted piece is null, has no
                        // ViewComponent, or has a missing or inactive first transform, then waits
                        // TS_0_5 before moving the camera. With no pieces, All is true on the
                        // first frame. If Target becomes null first, polling ends without moving
                        // the camera or setting IsReady back to true.
                        Observable.EveryUpdate()
                            .TakeWhile(_ => openKitchenPanel.Target != null)
                            .Where(_ => pieces.All(p =>
                                p == null ||
                                !p.HasComponent<ViewComponent>() ||
                                p.GetComponent<ViewComponent>().Transforms[0] == null ||
                                !p.GetComponent<ViewComponent>().Transforms[0].gameObject.activeSelf))
                            .Take(1)
                            .Delay(StaticVariables.TS_0_5)
                            .Subscribe(_ =>
                            {
                                // Assigning the target starts the camera move, and IsReady returns
                                // to true here, before that move has finished.
                                MainCamera.CameraTarget.Value = openKitchenPanel.Target;
                                IsReady = true;

                                // The blocker is lifted on the first idle camera from
                                // CameraStream; if the stream completes with no match,
                                // FirstOrDefault emits a default and lifts it then.
                                StreamSystem.CameraStream
                                    .Where(cc => cc.State.Value == CameraState.Idle)
                                    .FirstOrDefault()
                                    .Subscribe(_1 => { openKitchenPanel.InputBlocker.enabled = false; })
                                    .AddTo(Disposer).AddTo(openKitchenPanel.Disposer);
                            })
                            .AddTo(Disposer).AddTo(openKitchenPanel.Disposer).AddTo(MainCamera.Disposer);

                        Observable.NextFrame()
                            .Subscribe(_ =>
                            {
                                openKitchenPanel.Toggle.IsOn = false;
                                toggle.IsOn = false;
                            })
                            .AddTo(Disposer)
                            .AddTo(toggle.Disposer)
                            .AddTo(openKitchenPanel.Disposer);
                    })
                    .AddTo(Disposer).AddTo(openKitchenPanel.Disposer);
            })
            .AddTo(Disposer);
    }
}
