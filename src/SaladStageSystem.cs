/*
 * Drives the salad recipe's panels: salad progression events that arrive while the camera is idle
 * start per-frame checks that switch the stage panel or overview panel on once the current step
 * and stage condition holds. OnEnable first resolves the stage panel, overview panel and bowl
 * absorb toggles asynchronously and caches them in fields. DependenciesLoaded holds each
 * progression event back until both panels are in place. Each check ends once its panel is on, and
 * is disposed with this system's Disposer or with the panel's own Disposer.
 */
#pragma warning disable 0649
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using  Zenject;
using UniRx;

public class SaladStageSystem : SystemBehaviour
{
	private CompositeDisposable Step3Stage1Disposer = new CompositeDisposable();
	[Inject]
	public StageToggleEntities StageToggleEntities { get; set; }
	[Inject]
	public StageNavigationEntities StageNavigationEntities { get; set; }
	[Inject]
	public StreamSystem StreamSystem { get; set; }
	private IGroup LettuceEntities;
	private IGroup FoodTypeEntities;
	private IGroup InventoryEntities;
    private StageToggle stagePanel;
    private StageToggle overviewPanel;
    private AbsorbComponent bowlAbsorb;
    private InputAnchorComponent inputAnchor;

    /// <summary>
    /// Set inside the toggle lookup callback; progression events wait for it to be true, so the
    /// cached toggles are assigned before any branch below reads them.
    /// </summary>
    [SerializeField]
	private BoolReactiveProperty DependenciesLoaded = new BoolReactiveProperty();

    #region Mandatory Inherited Entity Methods
		public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
		{
			base.Initialize(eventSystem, poolManager, groupFactory);

			// Groups read by the per-frame checks: lettuce entities, entities with both a food
			// type and a color, and inventories.
			LettuceEntities = CreateGroup(typeof(LettuceComponent));
			FoodTypeEntities = CreateGroup(typeof(FoodTypeComponent), typeof(ColorComponent));
			InventoryEntities = CreateGroup(typeof(InventoryComponent));
		}
	#endregion

	public override void OnEnable ()
	{
		base.OnEnable ();

        var stagePanel = StageToggleEntities.GetStageToggleAsync("StagePanel");
        var overviewPanel = StageToggleEntities.GetStageToggleAsync("OverviewPanel");
        var bowlAbsorb = StageToggleEntities.GetStageToggleAsync("Bowl/Container/Absorb");

		// CombineLatest fires only after all three lookups have produced a value, then again on
		// any later value; each time it refreshes the cached toggles, reads the bowl's
		// AbsorbComponent and the InputAnchorComponent on its interaction area, and flags loading
		// done when both panels are non-null.
		Observable.CombineLatest(stagePanel, overviewPanel, bowlAbsorb, (stagePanel, overviewPanel, bowlAbsorbToggle) => {
            this.stagePanel = stagePanel;
            this.overviewPanel = overviewPanel;
            this.bowlAbsorb = bowlAbsorbToggle.GetComponent<AbsorbComponent>();
            this.inputAnchor = this.bowlAbsorb.InteractionArea.Value.GetComponent<InputAnchorComponent>();
			DependenciesLoaded.Value = this.stagePanel != null && this.overviewPanel != null;
			return true;
		}).Subscribe (_ => {
		}).AddTo (Disposer);

		// SelectMany delays each salad event until DependenciesLoaded is true; StartWith replays
		// the current value so an already loaded system passes the event on at once, and
		// FirstOrDefault takes only the first true value, so each event is emitted once.
		StreamSystem
			.ProgressionStream
			.Where (e => e.RecipeName == RecipeType.Salad)
			.SelectMany (e => DependenciesLoaded
					.DistinctUntilChanged()
					.StartWith(DependenciesLoaded.Value)
					.Where(value => value).FirstOrDefault()
					.Select (_ => e))
				.Subscribe (e => {

					// Only events with an idle camera start checks; events in any other camera
					// state are dropped.
					if (e.CameraState == CameraState.Idle) {
						
						// Step 1 Stage 1: each frame the panel is set on as soon as any lettuce
						// reports IsSelected; TakeWhile ends the check on the next frame.
						if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage1) {
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
								.TakeWhile (_ => this.stagePanel.IsOn == false)
								.Subscribe (_ => this.stagePanel.IsOn = LettuceEntities.Entities.Select(en => en.GetComponent<LettuceComponent>()).Any(l => l.IsSelected.Value))
								.AddTo (Disposer)
								.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step1 && e.State.Stage == Stage.Stage2) {
							// Step 1 Stage 2: the panel turns on only while exactly three lettuce
							// entities exist, so with two or four it stays off.
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
								.TakeWhile (_ => this.stagePanel.IsOn == false)
								.Subscribe (_ => this.stagePanel.IsOn = LettuceEntities.Entities.Count == 3)
								.AddTo (Disposer)
								.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step2) {
							Step3Stage1Disposer.Clear ();
							
							// Only lettuce food entities are moved into the bowl; the HasComponent
							// test repeats the group's own filter.
							var foodTypeEntities = FoodTypeEntities.Entities.Where (fte => fte.HasComponent<FoodTypeComponent> () && fte.GetComponent<FoodTypeComponent> ().Type == FoodType.Lettuce);
                           
                            foreach (var f in foodTypeEntities)
 							{   
								var rb = f.GetComponent<Rigidbody>();
                                var viewComponent = f.GetComponent<ViewComponent>();          
                                // Random offset drawn within the anchor's spread range on each
                                // axis, which scatters the pieces.
                                var randomOffset = new Vector3(Random.Range(inputAnchor.SpreadX.MinValue, inputAnchor.SpreadX.MaxValue),
                                                           Random.Range(inputAnchor.SpreadY.MinValue, inputAnchor.SpreadY.MaxValue),
                                                           Random.Range(inputAnchor.SpreadZ.MinValue, inputAnchor.SpreadZ.MaxValue));
                                // The first view transform is reparented under the bowl container
                                // without keeping its world position, then placed 0.15 units below
                                // the input anchor plus the offset; an anchor at y 1.0 with offset
                                // y 0.05 gives y 0.9.
                                viewComponent.Transforms[0].SetParent(this.bowlAbsorb.Container.Value, false);
                                viewComponent.Transforms[0].position = inputAnchor.InputAnchor.position - 0.15f * Vector3.up + randomOffset;
                                // Clearing isKinematic hands the piece to the physics simulation.
                                rb.isKinematic = false;
                            }
                          

								// The overview panel turns on once any inventory holds an item
								// prefab; the tag test reads the captured event, so if that
								// event's camera target is not the fridge the check ends on its
								// first frame.
								StageNavigationEntities.EveryUpdateUntilStageChanged ()
								.TakeWhile(_ => this.overviewPanel.IsOn == false && e.CameraTargetTag == CameraTargetTag.Fridge)
								.Subscribe (_ => this.overviewPanel.IsOn = InventoryEntities.Entities.Select(entity => entity.GetComponent<InventoryComponent>()).Any (inventory => inventory.ItemPrefab.Value != null))
								.AddTo (Disposer)
								.AddTo(this.overviewPanel.Disposer);

						} else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage1) {
							// Step 3 Stage 1 sets the panel on at once, with no per-frame check.
							this.stagePanel.IsOn = true;

						} else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage2) {
							Step3Stage1Disposer.Clear ();
							
							// Step 3 Stages 2 and 3 set the panel on the first frame the check
							// runs, after which TakeWhile ends it.
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
								.TakeWhile (_ => this.stagePanel.IsOn == false)
								.Subscribe (_ => this.stagePanel.IsOn = true)
								.AddTo (Disposer)
								.AddTo (this.stagePanel.Disposer);
						} else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3) {
							StageNavigationEntities.EveryUpdateUntilStageChanged ()
								.TakeWhile (_ => this.stagePanel.IsOn == false)
								.Subscribe (_ => this.stagePanel.IsOn = true)
								.AddTo (Disposer)
								.AddTo (this.stagePanel.Disposer);
						}
					}
			}).AddTo(Disposer);
	}
}
