/*
 * Drives the sandwich recipe's panels in the same way: sandwich progression events, held back
 * until the stage panel, overview panel and sandwich plate absorb toggles have loaded, start
 * per-frame checks while the camera is idle. Each check switches the stage panel or overview panel
 * on once the condition for the current step and stage holds. The checks read bread entities and
 * inventories, and end once their panel is on.
 */
#pragma warning disable 0649
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using  Zenject;
using UniRx;

public class SandwichStageSystem : SystemBehaviour
{
	[Inject]
	private StreamSystem StreamSystem;
	private IGroup BreadEntities;
	private IGroup InventoryEntities;
	[Inject]
	public StageToggleEntities StageToggleEntities { get; set; }
	[Inject]
	public StageNavigationEntities StageNavigationEntities { get; set; }
	private StageToggle stagePanel;
	private StageToggle overviewPanel;
	private StageToggle sandwichPlateAbsorb;

	[SerializeField]
	private BoolReactiveProperty DependenciesLoaded = new BoolReactiveProperty();

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);
		BreadEntities = CreateGroup (typeof(BreadComponent));
		InventoryEntities = CreateGroup (typeof(InventoryComponent));
	}

	public override void OnEnable ()
	{
		base.OnEnable ();

		var stagePanel = StageToggleEntities.GetStageToggleAsync ("StagePanel");
		var overviewPanel = StageToggleEntities.GetStageToggleAsync ("OverviewPanel");
		var sandwichPlateAbsorb = StageToggleEntities.GetStageToggleAsync ("SandwichPlate/Container/Absorb");

		// Here all three toggles must be non-null for DependenciesLoaded to become true; the plate
		// toggle is cached whole and its AbsorbComponent is looked up only in Step 3 Stage 3.
		Observable.CombineLatest (stagePanel, overviewPanel, sandwichPlateAbsorb, (stagePanel, overviewPanel, sandwichPlateAbsorb) => {
			this.stagePanel = stagePanel;
			this.overviewPanel = overviewPanel;
			this.sandwichPlateAbsorb = sandwichPlateAbsorb;
			DependenciesLoaded.Value = this.stagePanel != null && this.overviewPanel != null && this.sandwichPlateAbsorb != null;
			return true;
		}).Subscribe (_ => {
		}).AddTo (Disposer);

		// Each sandwich event waits for the first true DependenciesLoaded value, the current one
		// included, and then passes through once.
		StreamSystem
			.ProgressionStream
			.Where (e => e.RecipeName == RecipeType.Sandwich)
			.SelectMany (e => DependenciesLoaded
				.DistinctUntilChanged()
				.StartWith(DependenciesLoaded.Value)
				.Where(value => value).FirstOrDefault()
				.Select (_ => e))
			.Subscribe (e => {
				// Events in any camera state other than idle start no checks.
				if (e.CameraState == CameraState.Idle) {

						// Step 1 Stage 1: the panel turns on when any bread reports IsSelected.
						if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage1) {
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
							.TakeWhile (_ => this.stagePanel.IsOn == false)
							.Subscribe (_ => this.stagePanel.IsOn = BreadEntities.Entities.Select(en => en.GetComponent<BreadComponent>()).Any(l => l.IsSelected.Value))
							.AddTo (Disposer)
							.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage2) {
							// Step 1 Stage 2: the panel turns on once any bread's FullBread object
							// is inactive.
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
							.TakeWhile (_ => this.stagePanel.IsOn == false)
								.Subscribe (_ => this.stagePanel.IsOn = BreadEntities.Entities.Select(en => en.GetComponent<BreadComponent>())
									.Any(bread => bread.FullBread.activeSelf == false))
							.AddTo (Disposer)
							.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step2) {
							// Step 2: the overview panel turns on once any inventory holds an item
							// prefab; the check runs only while the captured event's camera target
							// is the fridge.
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
							.TakeWhile(_ => this.overviewPanel.IsOn == false && e.CameraTargetTag == CameraTargetTag.Fridge)
							.Subscribe (_ => this.overviewPanel.IsOn = InventoryEntities.Entities.Select(entity => entity.GetComponent<InventoryComponent>()).Any (inventory => inventory.ItemPrefab.Value != null))
							.AddTo (Disposer)
							.AddTo(this.overviewPanel.Disposer);

						} else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage1) {
							// Step 3 Stages 1 and 2 set the panel on the first frame the check
							// runs.
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
							.TakeWhile (_ => this.stagePanel.IsOn == false)
							.Subscribe (_ => this.stagePanel.IsOn = true)
							.AddTo (Disposer)
							.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage2) {


							StageNavigationEntities.EveryUpdateUntilStageChanged ()
								.TakeWhile (_ => this.stagePanel.IsOn == false)
								.Subscribe (_ => this.stagePanel.IsOn = true)
								.AddTo (Disposer)
								.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3) {

							// The check below starts only when the plate toggle carries an
							// AbsorbComponent; otherwise this stage starts no check and the panel
							// is left as it is.
							var sandwichPlateAbsorbComponent = this.sandwichPlateAbsorb.GetComponent<AbsorbComponent>();

							if (sandwichPlateAbsorbComponent != null)
							{
								// The panel turns on when every bread's upper half has a kinematic
								// Rigidbody; with no bread entities All returns true, so the panel
								// turns on in the first frame.
								StageNavigationEntities.EveryUpdateUntilStageChanged ()
									.TakeWhile (_ => this.stagePanel.IsOn == false)
									.Subscribe (_ => this.stagePanel.IsOn = BreadEntities.Entities.Select(en => en.GetComponent<BreadComponent>())
										.All(bread => { var testdependency = true; return bread.UpperHalfBread.GetComponent<Rigidbody>().isKinematic == testdependency; }))
									.AddTo (Disposer)
									.AddTo (this.stagePanel.Disposer);
							}
						}
					}
			}).AddTo (Disposer);
	}
}
