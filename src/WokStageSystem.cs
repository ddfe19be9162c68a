/*
 * Watches wok-recipe progression events and, while the camera is idle, turns on the stage or
 * overview panel once the current step's condition holds. OnEnable first gathers the panels,
 * camera, stove target and wok into fields through one CombineLatest, setting DependenciesLoaded
 * when all are non-null. Each progression event waits for that flag, then starts a per-frame check
 * that runs until the stage changes. The groups created in Initialize are subscribed to in
 * OnEnable, so Initialize has to have run first.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class WokStageSystem : SystemBehaviour
{
	IGroup WokEntities;
	IGroup CurryEntities;
	IGroup InventoryEntities;
	IGroup CameraTargets;

	StageToggle stagePanel;
	StageToggle overviewPanel;
	CameraComponent CameraComponent;
	CameraTarget StoveTarget;
	WokComponent wokComponent;

	[Inject] public StageToggleEntities StageToggleEntities { get; set; }
	[Inject] public StageNavigationEntities StageNavigationEntities { get; set; }
	[Inject] StreamSystem StreamSystem { get; set; }

	[SerializeField] BoolReactiveProperty DependenciesLoaded = new BoolReactiveProperty();

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		WokEntities = CreateGroup(typeof(WokComponent));
		CurryEntities = CreateGroup(typeof(DeformableSauceComponent), typeof(HeatableComponent), typeof(CurryComponent));
		InventoryEntities = CreateGroup(typeof(InventoryComponent));

		CameraTargets = CreateGroup(typeof(CameraTarget));
	}

	public override void OnEnable ()
	{
		base.OnEnable();

		// The filters below capture this local, so they read the latest StoveButtonClickedEvent
		// heat; it stays 0 until the first click.
		var heat = 0f;
		EventSystem.OnEvent<StoveButtonClickedEvent>()
			.Subscribe(e => heat = e.Heat)
			.AddTo(Disposer);

		var StageTogglePanel = StageToggleEntities.GetStageToggleAsync("StagePanel", false);
		var OverviewPanel = StageToggleEntities.GetStageToggleAsync("OverviewPanel", false);

		// Only stove targets carrying neither a stage nor a recipe tag qualify. This local shadows
		// the StoveTarget field.
		var StoveTarget = CameraTargets.OnAdd()
			.Where(e => e.GetComponent<CameraTarget>().Type == CameraTargetTag.Stove
				&& !e.HasComponent<StageTagComponent>() && !e.HasComponent<RecipeTagComponent>());

		// CombineLatest emits only after every source has produced a value, and again whenever any
		// of them emits, so the fields always hold the newest of each.
		Observable.CombineLatest(StageTogglePanel, OverviewPanel, StreamSystem.CameraReady,  StoveTarget, WokEntities.OnAdd(), (stagePanel, overviewPanel, cameraEntity, stoveTargetEntity, wokEntity) => {

			this.stagePanel = stagePanel;
			this.overviewPanel = overviewPanel;
			this.CameraComponent = cameraEntity.GetComponent<CameraComponent>();
			this.StoveTarget = stoveTargetEntity.GetComponent<CameraTarget>();
			this.wokComponent = wokEntity.GetComponent<WokComponent>();

			DependenciesLoaded.Value = this.stagePanel != null && this.overviewPanel != null && this.CameraComponent != null && this.StoveTarget != null && this.wokComponent != null;

			return true;
		}).Subscribe().AddTo(Disposer);

		StreamSystem.ProgressionStream
			.Where(x => x.RecipeName == RecipeType.Wok)
			.SelectMany(e => DependenciesLoaded.DistinctUntilChanged().StartWith(DependenciesLoaded.Value).Where(value => value == true).FirstOrDefault().Select(_ => e))
			.Subscribe(e =>
			{
				if (e.CameraState == CameraState.Idle)
				{
					if (e.State.Step == Step.Step2)
					{
						// TakeWhile ends the polling once the overview panel is on. If the event's
						// target is not the fridge, it ends on the first frame.
						StageNavigationEntities.EveryUpdateUntilStageChanged().TakeWhile(_ => !overviewPanel.IsOn && e.CameraTargetTag == CameraTargetTag.Fridge)
							.Subscribe(_ => {
								// The overview panel opens as soon as any inventory holds an item
								// prefab.
								overviewPanel.IsOn = InventoryEntities.Entities.Select(entity => entity.GetComponent<InventoryComponent>())
									.Any(inventory => inventory.ItemPrefab.Value != null);
							}).AddTo(Disposer)
							.AddTo(overviewPanel.Disposer);
					}
					else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage1)
					{
						StageNavigationEntities.EveryUpdateUntilStageChanged().Where(_ => heat > 0f)
							.Subscribe(_ => stagePanel.IsOn = true).AddTo(Disposer)
							.AddTo(stagePanel.Disposer);
					}
					else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage2)
					{
						// Both conditions must hold: some curry sauce at a percentage of at least
						// 1 (fully deformed), and nonzero stove heat.
						StageNavigationEntities.EveryUpdateUntilStageChanged().Where(_ => CurryEntities.Entities.Any(entity => entity.GetComponent<DeformableSauceComponent>().CurrentPercentage.Value >= 1f) && heat > 0f)
							.Subscribe(_ => stagePanel.IsOn = true).AddTo(Disposer)
							.AddTo(stagePanel.Disposer);
					}
					else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3)
					{
						// Also added to the wok's disposer, so the check stops when either the
						// panel or the wok is disposed.
						StageNavigationEntities.EveryUpdateUntilStageChanged()
							.Subscribe(_ => {
								if (wokComponent.State.Value == WokState.AddedRice) {
									stagePanel.IsOn = true;
								}
							}).AddTo(Disposer)
							.AddTo(stagePanel.Disposer)
							.AddTo(wokComponent.Disposer);
					}
				}
			}).AddTo(Disposer);
	}
}
