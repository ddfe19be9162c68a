/*
 * Drives the pasta recipe's stage flow. It waits for four named stage toggles, a pot-and-drainer
 * entity, the camera and the general stove camera target, then reacts to pasta progression events.
 * CombineLatest sets DependenciesLoaded once all of those are present, and progression events are
 * held until then. While the camera moves, draining is switched off. Once the camera is idle, the
 * step and stage decide which condition, checked every update until the stage changes, turns on
 * the stage panel, the next button or the overview panel.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

public class PastaStageSystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem;
    IGroup InventoryEntities;
    IGroup PotDrainers;
    IGroup CameraTargets;
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }
    [Inject] PastaPackageSelectors PackageSelectors;

    private StageToggle stagePanel;
    private StageToggle overviewPanel;
    private StageToggle potAbsorbToggle;
    private StageToggle nextButton;
    private IEntity potDrainerEntity;
    private IEntity cameraEntity;
    private IEntity stoveTargetEntity;
    private AbsorbComponent absorbComponent;
    private DrainerComponent drainer;
    private CameraComponent CameraComponent;
    private CameraTarget StoveTarget;

    [SerializeField]
    private UniRx.BoolReactiveProperty DependenciesLoaded = new UniRx.BoolReactiveProperty();

    [SerializeField]
    private int MinimumRequiredPasta = 1;

    /// <summary>
    /// Cleared on each idle pasta event, which ends the pour handler registered for the previous
    /// stage.
    /// </summary>
    private UniRx.CompositeDisposable stepStageDisposer = new UniRx.CompositeDisposable();
    private StepStage currentStepStage = new StepStage();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        this.InventoryEntities = CreateGroup(typeof(InventoryComponent));

        PotDrainers = CreateGroup(typeof(PotComponent), typeof(DrainerComponent));
        CameraTargets = CreateGroup(typeof(CameraTarget));

    }
    public override void OnEnable()
    {
        base.OnEnable();
        var stagePanelAsync = StageToggleEntities.GetStageToggleAsync("StagePanel");
        var overviewPanelAsync = StageToggleEntities.GetStageToggleAsync("OverviewPanel");
        var potAbsorbToggleAsync = StageToggleEntities.GetStageToggleAsync("Pot/Container/PotAbsorb");
        var nextButtonAsync = StageToggleEntities.GetStageToggleAsync("StagePanel/NextButton");

        // Use the general stove target, not one tagged to a stage or recipe.
        var stoveTargetAsync = CameraTargets.OnAdd()
                                               .Where(e =>
                                               e.GetComponent<CameraTarget>().Type
                                               == CameraTargetTag.Stove &&
                                               !e.HasComponent<StageTagComponent>() && !e.HasComponent<RecipeTagComponent>());

        // Emits once every source has produced a value, then again whenever any source produces a
        // new one, so the fields always hold the latest of each. The empty Subscribe only starts
        // the combination.
        Observable.CombineLatest(stagePanelAsync, overviewPanelAsync, potAbsorbToggleAsync, nextButtonAsync, PotDrainers.OnAdd(), StreamSystem.CameraReady, stoveTargetAsync, (stagePanel, overviewPanel, potAbsorbToggle, nextButton, potDrainerEntity, cameraEntity, stoveTargetEntity) => {
            this.stagePanel = stagePanel;
            this.overviewPanel = overviewPanel;
            this.potAbsorbToggle = potAbsorbToggle;
            this.nextButton = nextButton;

            this.potDrainerEntity = potDrainerEntity;
            this.cameraEntity = cameraEntity;
            this.stoveTargetEntity = stoveTargetEntity;
            this.absorbComponent = this.potAbsorbToggle == null ? null : this.potAbsorbToggle.GetComponent<AbsorbComponent>();
            this.drainer = potDrainerEntity == null ? null : potDrainerEntity.GetComponent<DrainerComponent>();
            this.CameraComponent = cameraEntity == null ? null : cameraEntity.GetComponent<CameraComponent>();
            this.StoveTarget = stoveTargetEntity == null ? null : stoveTargetEntity.GetComponent<CameraTarget>();

            DependenciesLoaded.Value = this.stagePanel != null && this.overviewPanel != null && this.potAbsorbToggle != null && this.nextButton != null && potDrainerEntity != null && cameraEntity != null && stoveTargetEntity != null;
            
            return true;
        }).Subscribe().AddTo(Disposer);

        // SelectMany holds each event until DependenciesLoaded is true, and StartWith lets an
        // already-true value pass at once. While the camera moves, draining is force-set to false,
        // so subscribers are notified even if it was already false.
        this.StreamSystem.ProgressionStream.SelectMany(e => DependenciesLoaded.DistinctUntilChanged().StartWith(DependenciesLoaded.Value).Where(value => value).FirstOrDefault().Select(_ => e)).Where(x => x.RecipeName == RecipeType.Pasta && x.CameraState == CameraState.Transitioning).Subscribe(e => {
            this.drainer.IsDraining.SetValueAndForceNotify(false);
        }).AddTo(Disposer);

        // Each idle pasta event replaces the per-stage state. The stage-specific watchers below
        // end through EveryUpdateUntilStageChanged.
        this.StreamSystem.ProgressionStream.Where(x => x.RecipeName == RecipeType.Pasta && x.CameraState == CameraState.Idle).SelectMany(e => DependenciesLoaded.DistinctUntilChanged().StartWith(DependenciesLoaded.Value).Where(value => value).FirstOrDefault().Select(_ => e)).Subscribe(e => {
            currentStepStage = e.State;
            this.stepStageDisposer.Clear();

            if (e.State.Step == Step.Step1) {
                // Counts absorbed items with CookedPercent above 0.49 and shows the stage panel
                // once that count reaches MinimumRequiredPasta. With the default of 1, a single
                // piece at 0.5 is enough. TakeWhile stops the check once the panel is on.
                if (e.State.Stage == Stage.Stage1)
                {
                    // Show the stage panel once enough pasta is cooked.
                    this.StageNavigationEntities.EveryUpdateUntilStageChanged().TakeWhile(_ => !this.stagePanel.IsOn).Where(_ => this.absorbComponent != null && !(this.absorbComponent.Items.Count(y => y.GetComponent<HeatableComponent>().CookedPercent.Value > 0.49f) < MinimumRequiredPasta)).Subscribe(_ => this.stagePanel.isOn.Value = true).AddTo(Disposer).AddTo(this.stagePanel.Disposer);

                    // Acts only if the camera already targets some stove, and then swaps it to the
                    // general stove target found in OnEnable.
                    this.EventSystem.OnEvent<FinishedPouringPastaEvent>().Subscribe(_ => {
                        // Return the camera to the stove target after pouring
                        if (this.CameraComponent.CameraTarget.Value.Type == CameraTargetTag.Stove) {
                            this.CameraComponent.CameraTarget.Value = this.StoveTarget;
                        }
                    }).AddTo(Disposer).AddTo(stepStageDisposer);
                }
                else if (e.State.Stage == Stage.Stage2)
                {
                    // The watcher disposes itself on its first match. Once the pot has no absorbed
                    // items, the next button is shown and draining is force-reset exactly once.
                    System.IDisposable disposer = null;
                    disposer = StageNavigationEntities.EveryUpdateUntilStageChanged().Where(_ => this.absorbComponent.Items.Count <= 0).Subscribe(_ => {
                        disposer.Dispose();
                        this.nextButton.isOn.Value = true;
                        this.drainer.IsDraining.SetValueAndForceNotify(false);
                    }).AddTo(Disposer).AddTo(this.stagePanel.Disposer).AddTo(this.absorbComponent.Disposer);
                }
            }
            else if (e.State.Step == Step.Step2) {
                // While the overview panel is off and this event's camera target is the fridge,
                // the panel's state follows whether any inventory slot holds an item prefab.
                // TakeWhile ends the loop once the panel turns on.
                StageNavigationEntities.EveryUpdateUntilStageChanged().TakeWhile(_ => !this.overviewPanel.IsOn && e.CameraTargetTag == CameraTargetTag.Fridge).Subscribe(_ => {
                    this.overviewPanel.isOn.Value = this.InventoryEntities.Entities.Select(en => en.GetComponent<InventoryComponent>()).Any(inventory => inventory.ItemPrefab.Value != null);
                }).AddTo(Disposer).AddTo(this.overviewPanel.Disposer);
            }
        }).AddTo(Disposer);
    }
}
