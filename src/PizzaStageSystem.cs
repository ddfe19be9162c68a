/*
 * Runs the pizza recipe's stage flow. OnEnable first waits for the scene toggles, the oven and
 * plate components and a pizza entity, stores them in fields, and sets DependenciesLoaded once all
 * of them exist. Each pizza progression event is held until that flag is true and is then handled
 * by its camera state and step/stage. Idle events set up watchers that turn a panel on when the
 * player finishes the current task. Transitioning events move plates, the oven and the knife into
 * place. The oven heater's absorb list is shared state: it is snapshotted once, extended at Step3
 * Stage2 and restored at Step3 Stage1 and Stage3.
 */
using System;
using System.Linq;
using Zenject;
using UniRx;
using DG.Tweening;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;

public class PizzaStageSystem : SystemBehaviour
{
    [Inject]
    public OvenEntities OvenEntities { get; set; }

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    /// <summary>
    /// Both groups are created in Initialize, and OnEnable subscribes to Pizzas.OnAdd, so
    /// Initialize has to run first.
    /// </summary>
    private IGroup Pizzas;
    private IGroup InventoryEntities;
    private AbsorbComponent pizzaAbsorber;
    private HeaterComponent ovenHeater;
    private PizzaComponent pizzaComponent;
    private StageToggle stagePanel, overviewPanel, knifeToggle, ovenPlateToggle, ovenPanel;
    /// <summary>
    /// Snapshot of the oven heater's absorbs, taken on the first idle event that finds it null or
    /// empty, and written back to undo the pizza absorber appended at Step3 Stage2.
    /// </summary>
    private AbsorbComponent[] originOvenHeaterAbsorbs;

    /// <summary>
    /// Gate for the progression stream: each event waits until this is true. Only the second
    /// CombineLatest in OnEnable sets it.
    /// </summary>
    [SerializeField]
    private BoolReactiveProperty DependenciesLoaded = new BoolReactiveProperty();

    /// <summary>
    /// Delay between enough dough pieces being cut at Step3 Stage4 and the stage panel turning on.
    /// </summary>
    private readonly TimeSpan oneSecond = TimeSpan.FromSeconds(1);

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // OnEnable reads both groups, so they must exist before it runs.
        Pizzas = CreateGroup(typeof(PizzaComponent));
        InventoryEntities = CreateGroup(typeof(InventoryComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        var absorbStageToggleAsync = StageToggleEntities.GetStageToggleAsync("OvenPlate/Container/ToolButton", false);
        var stagePanelAsync = StageToggleEntities.GetStageToggleAsync("StagePanel", false);
        var overviewPanelAsync = StageToggleEntities.GetStageToggleAsync("OverviewPanel", false);
        var ovenStageToggleAsync = StageToggleEntities.GetStageToggleAsync("Oven", false);
        var pizzaAbsorbStageToggleAsync = StageToggleEntities.GetStageToggleAsync("PizzaPlate/Container/Absorb", false);
        var knifeToggleAsync = StageToggleEntities.GetStageToggleAsync("CuttingBoardPanel/Container", false);
        // Emits the PizzaComponent of each pizza entity added to the group, so a newly added pizza
        // replaces the cached one.
        var pizzaComponentAsync = Pizzas.OnAdd().Select(x => x.GetComponent<PizzaComponent>());
        var ovenPanelAsync = StageToggleEntities.GetStageToggleAsync("OvenPanel", false);
        // Emits only for navigation entities tagged with the pizza recipe, so the second combine
        // stays idle until a pizza recipe exists.
        var recipeCreatedEvent = StageNavigationEntities.OnAdd().Where(e => e.GetComponent<RecipeTagComponent>().RecipeName == RecipeType.Pizza);
        // CombineLatest emits only after all five sources have emitted at least once, and again on
        // every later emission. Its selector stores the latest values in fields as a side effect,
        // which the second combine and the progression handlers rely on.
        var dependenciesLoaded = Observable.CombineLatest(
            stagePanelAsync, overviewPanelAsync, knifeToggleAsync, absorbStageToggleAsync, pizzaComponentAsync, (stagePanel, overviewPanel, knifeToggle, ovenPlateToggle, pizzaComponent) =>
            {
                this.stagePanel = stagePanel;
                this.overviewPanel = overviewPanel;
                this.knifeToggle = knifeToggle;
                this.ovenPlateToggle = ovenPlateToggle;
                this.pizzaComponent = pizzaComponent;
                return this.stagePanel != null && this.overviewPanel != null && pizzaAbsorber != null && ovenHeater != null && this.knifeToggle != null && this.ovenPlateToggle != null && this.pizzaComponent != null;
            }
        );
        // Runs after the first combine has emitted, a pizza recipe entity exists, and the absorb,
        // oven and oven panel toggles have each emitted. A null toggle clears the flag, so held
        // progression events keep waiting.
        var dependenciesLoadedSubscription = Observable
            .CombineLatest(
                dependenciesLoaded, recipeCreatedEvent, pizzaAbsorbStageToggleAsync, ovenStageToggleAsync, ovenPanelAsync, (a, b, pizzaAbsorbToggle, ovenToggle, ovenPanel) =>
                {
                    if (pizzaAbsorbToggle == null)
                    {
                        DependenciesLoaded.Value = false;
                        return false;
                    }
                    if (ovenToggle == null)
                    {
                        // Clearing the snapshot makes the next idle event re-read the absorbs from
                        // whichever oven heater is found next.
                        originOvenHeaterAbsorbs = null;
                        DependenciesLoaded.Value = false;
                        return false;
                    }
                    if (ovenPanel == null)
                    {
                        DependenciesLoaded.Value = false;
                        return false;
                    }
                    pizzaAbsorber = pizzaAbsorbToggle.GetComponent<AbsorbComponent>();
                    ovenHeater = ovenToggle.GetComponent<HeaterComponent>();
                    this.ovenPanel = ovenPanel;
                    // True only when all eight cached references are non-null.
                    DependenciesLoaded.Value = this.stagePanel != null && this.overviewPanel != null && pizzaAbsorber != null && ovenHeater != null && this.knifeToggle != null && this.ovenPlateToggle != null && this.pizzaComponent != null && this.ovenPanel != null;
                    return true;
                }
            )
            .Subscribe()
            .AddTo(Disposer);
        // Each pizza event waits on its own for the first true value of DependenciesLoaded.
        // StartWith lets it pass at once when the flag is already true, and then the event is
        // forwarded. Events that arrive while the flag is false are released when it turns true.
        var progressionEventSubscription = StreamSystem.ProgressionStream.Where(x => x.RecipeName == RecipeType.Pizza).SelectMany(e => DependenciesLoaded.DistinctUntilChanged().StartWith(DependenciesLoaded.Value).Where(value => value).FirstOrDefault().Select(_ => e)).Subscribe(e =>
        {
            // Only Idle and Transitioning camera states are handled; events with any other camera
            // state do nothing.
            if (e.CameraState == CameraState.Idle)
            {
                if (originOvenHeaterAbsorbs == null || originOvenHeaterAbsorbs.Length == 0)
                {
                    originOvenHeaterAbsorbs = ovenHeater.Absorbs;
                }
                if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage1)
                {
                    // Pairwise needs two distinct states, so only a real change from Raw to
                    // KneadDough counts. A state that is already KneadDough on arrival does not
                    // count. TakeWhile is checked only when a state arrives, so a stale watcher
                    // ends on its next emission after the panel turns on or the stage changes.
                    pizzaComponent.State
                        .DistinctUntilChanged()
                        .Pairwise()
                        .TakeWhile(_ => !stagePanel.IsOn && StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step1 && StageNavigationEntities.CurrentStepStage.Value.Stage == Stage.Stage1)
                        .Where(s => s.Previous == PizzaState.Raw && s.Current == PizzaState.KneadDough)
                        .Subscribe(_ =>
                        {
                            EventSystem.Publish(new FinishedKneadingDoughEvent());
                        })
                        .AddTo(Disposer)
                        .AddTo(stagePanel.Disposer)
                        .AddTo(pizzaComponent.Disposer);
                }
                else if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage2)
                {
                    // Turns the stage panel on the first time the pizza reaches AddedSauce.
                    // TakeWhile ends the watcher on the next state emission after the panel is on,
                    // and the three AddTo calls end it when the system, the panel or the pizza is
                    // disposed.
                    pizzaComponent.State
                        .DistinctUntilChanged()
                        .TakeWhile(_ => !stagePanel.IsOn)
                        .Where(s => s == PizzaState.AddedSauce)
                        .Subscribe(_ =>
                        {
                            stagePanel.IsOn = true;
                        })
                        .AddTo(Disposer)
                        .AddTo(stagePanel.Disposer)
                        .AddTo(pizzaComponent.Disposer);
                }
                else if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage3)
                {
                    // Same pattern as Stage2, but it waits for AddedCheese.
                    pizzaComponent.State
                        .DistinctUntilChanged()
                        .TakeWhile(_ => !stagePanel.IsOn)
                        .Where(s => s == PizzaState.AddedCheese)
                        .Subscribe(_ =>
                        {
                            stagePanel.IsOn = true;
                        })
                        .AddTo(Disposer)
                        .AddTo(stagePanel.Disposer)
                        .AddTo(pizzaComponent.Disposer);
                }
                else if (e.State.Step == Step.Step2)
                {
                    // Polls each frame until the stage changes. The camera target is read from
                    // this event and does not change, so if it is not Fridge the watcher ends on
                    // its first frame. Otherwise it turns the overview panel on as soon as any
                    // inventory holds an item prefab.
                    StageNavigationEntities.EveryUpdateUntilStageChanged()
                        .TakeWhile(_ =>
                            !overviewPanel.IsOn && e.CameraTargetTag == CameraTargetTag.Fridge
                        )
                        .Subscribe(_ =>
                        {
                            overviewPanel.IsOn = InventoryEntities.Entities
                                .Select(entity => entity.GetComponent<InventoryComponent>())
                                .Any(inventory => inventory.ItemPrefab.Value != null);
                        })
                        .AddTo(Disposer)
                        .AddTo(overviewPanel.Disposer);
                }
                else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage1)
                {
                    // Restores the snapshot, which drops a pizza absorber appended at Step3
                    // Stage2.
                    ovenHeater.Absorbs = originOvenHeaterAbsorbs;
                    // Checks the plate every frame; First ends the poll as soon as a pizza is on
                    // the plate and the panel has been turned on.
                    Observable.EveryUpdate()
                        .Where(_ => pizzaAbsorber.Items.Any(i => i != null && i.GetComponent<PizzaComponent>() != null))
                        .First()
                        .Subscribe(unused =>
                        {
                            stagePanel.IsOn = true;
                        })
                        .AddTo(Disposer)
                        .AddTo(pizzaAbsorber.Disposer);
                }
                else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage2)
                {
                    // Closed over by the per-frame watcher below, so it remembers across frames
                    // that the oven was turned on during this stage.
                    var heated = false;
                    var ovenToggle = OvenEntities.GetOven().GetComponent<StageToggle>();
                    // On the next late update, appends the pizza absorber to the heater's absorbs
                    // and closes the oven panel. For example, two absorbs become three with the
                    // pizza absorber last. Array.Resize allocates a new array, so
                    // originOvenHeaterAbsorbs still holds the old one.
                    Observable.EveryLateUpdate().FirstOrDefault().Subscribe(_ =>
                    {
                        Array.Resize(ref ovenHeater.Absorbs, ovenHeater.Absorbs.Length + 1);
                        ovenHeater.Absorbs[ovenHeater.Absorbs.Length - 1] = pizzaAbsorber;
                        ovenPanel.IsOn = false;
                    })
                    .AddTo(Disposer)
                    .AddTo(stagePanel.Disposer)
                    .AddTo(pizzaComponent.Disposer)
                    .AddTo(ovenPanel.Disposer);

                    if (ovenToggle != null)
                    {
                        // The oven has to turn on and then off. With frames off, on, on, off,
                        // heated is set on the second frame and the pizza is marked Baked on the
                        // fourth. TakeWhile stops polling on the frame after the panel turns on.
                        StageNavigationEntities.EveryUpdateUntilStageChanged()
                            .TakeWhile(_ => !stagePanel.IsOn)
                            .Subscribe(_ =>
                            {
                                if (ovenToggle.IsOn)
                                {
                                    heated = true;
                                }
                                if (heated && !ovenToggle.IsOn)
                                {
                                    pizzaComponent.State.Value = PizzaState.Baked;
                                    stagePanel.IsOn = true;
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(stagePanel.Disposer)
                            .AddTo(pizzaComponent.Disposer);
                    }
                }
                else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3)
                {
                    // Undoes Stage2's absorber and Stage4's cut limit, clears the knife, and shows
                    // the panel at once.
                    ovenHeater.Absorbs = originOvenHeaterAbsorbs;
                    SliceUtilities.GlobalMinCutVolume = SliceUtilities.DefaultGlobalMinCutVolume;
                    knifeToggle.GetComponent<KnifeComponent>().Type.Value = KnifeType.None;
                    stagePanel.IsOn = true;
                }
                else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage4)
                {
                    // Both listeners below stop on their next event once the knife type changes,
                    // for example when Stage3 sets it to None.
                    var knifeComponent = knifeToggle.GetComponent<KnifeComponent>();
                    knifeComponent.Type.Value = KnifeType.PizzaKnife;
                    // Any slice progress hides the stage panel while it is shown.
                    EventSystem.OnEvent<SliceProgressEvent>()
                        .TakeWhile(_ => knifeComponent.Type.Value == KnifeType.PizzaKnife)
                        .Where(_ => stagePanel.IsOn)
                        .Subscribe(_ =>
                        {
                            stagePanel.IsOn = false;
                        })
                        .AddTo(Disposer)
                        .AddTo(stagePanel.Disposer);
                    // Runs only after a completed slice leaves at least four dough pieces on the
                    // plate.
                    EventSystem.OnEvent<SliceCompletedEvent>()
                        .TakeWhile(_ => knifeComponent.Type.Value == KnifeType.PizzaKnife)
                        .Where(_ => pizzaAbsorber.Items.Where(y => y != null && y.GetComponent<DoughComponent>() != null).Count() >= 4)
                        .Subscribe(unused =>
                        {
                            var minCutVolumeMetCount = 0;
                            var dough = new System.Collections.Generic.List<SliceComponent>();
                            // One one-second panel timer starts for each dough piece from the
                            // fourth onward. With five pieces, two timers both turn the panel on.
                            foreach (var item in pizzaAbsorber.Items)
                            {
                                if (item != null)
                                {
                                    var childDough = item.GetComponent<DoughComponent>();
                                    if (childDough != null)
                                    {
                                        var script = item.GetComponent<SliceComponent>();
                                        dough.Add(script);
                                        if (dough.Count >= 4)
                                        {
                                            Observable
                                                .Timer(oneSecond)
                                                .Subscribe(_ =>
                                                {
                                                    stagePanel.IsOn = true;
                                                })
                                                .AddTo(Disposer)
                                                .AddTo(stagePanel.Disposer)
                                                .AddTo(pizzaAbsorber.Disposer);
                                        }
                                    }
                                }
                            }
                            if (dough.Count >= 4)
                            {
                                foreach (var script in dough)
                                {
                                    // The size limit grows with the piece count, as count / 4 ×
                                    // minSize. Four pieces give a factor of 1, so each piece must
                                    // be at most minSize; six pieces allow 1.5 × minSize.
                                    if (script.Volume.Value <= ((float)dough.Count / 4) * script.minSize)
                                    {
                                        minCutVolumeMetCount++;
                                    }
                                }
                                // Only when every piece meets its limit is the global minimum cut
                                // volume raised to infinity. Stage3 sets it back to the default.
                                if (minCutVolumeMetCount >= dough.Count)
                                {
                                    SliceUtilities.GlobalMinCutVolume = Mathf.Infinity;
                                }
                            }
                        })
                        .AddTo(Disposer)
                        .AddTo(stagePanel.Disposer)
                        .AddTo(pizzaAbsorber.Disposer);
                }
            }
            else if (e.CameraState == CameraState.Transitioning)
            {
                if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage2)
                {
                    // Turns the oven plate toggle on a frame later. AddTo(pizzaComponent) also
                    // ends the subscription when the pizza's GameObject is destroyed.
                    Observable
                        .NextFrame()
                        .Subscribe(_ =>
                        {
                            ovenPlateToggle.IsOn = true;
                        })
                        .AddTo(Disposer)
                        .AddTo(ovenPlateToggle.Disposer)
                        .AddTo(pizzaComponent);
                }
                else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3)
                {
                    // Opens the oven. About 0.2 seconds later it shows the plate model and starts
                    // the plate's move to the recipe.
                    OvenEntities.GetOven().IsOpen.Value = true;
                    Observable
                        .Timer(TimeSpan.FromSeconds(.2f))
                        .Subscribe(_ =>
                        {
                            StageToggleEntities.GetStageToggleAsync("PizzaPlateModel", true)
                                .FirstOrDefault()
                                .Subscribe(pizzaPlateModelToggle =>
                                {
                                    pizzaPlateModelToggle.IsOn = true;
                                })
                                .AddTo(Disposer)
                                .AddTo(pizzaComponent);
                            StageToggleEntities.GetStageToggleAsync("PizzaPlate/Container/MoveToRecipe", true)
                                .FirstOrDefault()
                                .Subscribe(pizzaMoveToRecipeToggle =>
                                {
                                    pizzaMoveToRecipeToggle.IsOn = true;
                                    // Publishes the condiments event after the move's configured
                                    // duration plus one more frame.
                                    Observable
                                        .Timer(TimeSpan.FromSeconds(pizzaMoveToRecipeToggle.GetComponent<MovableTargetComponent>().SequenceOptions.Duration))
                                        .DelayFrame(1)
                                        .Subscribe(_ =>
                                        {
                                            EventSystem.Publish(new PizzaReadyAddCondimentsEvent());
                                        })
                                        .AddTo(Disposer)
                                        .AddTo(pizzaComponent)
                                        .AddTo(pizzaMoveToRecipeToggle.Disposer);
                                })
                                .AddTo(Disposer)
                                .AddTo(pizzaComponent);
                        })
                        .AddTo(Disposer)
                        .AddTo(pizzaComponent);
                }
                else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage4)
                {
                    // Leaving for the slicing stage turns the oven plate toggle off.
                    ovenPlateToggle.IsOn = false;
                }
            }
        })
            .AddTo(Disposer);
    }
}
