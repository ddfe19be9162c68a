/*
 * Shows the reset-recipe panel only while the camera targets the overview and some recipe sits at
 * Step2 or Step3 of Stage1. It returns every stage-navigating entity to Step.None, Stage1 when the
 * food menu opens or the confirmable button is pressed twice. Initialize must run first so the
 * group exists and the panel starts off.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using Zenject;


public class ResetRecipeSystem : SystemBehaviour {

	#region Inspector

	public StageToggle ResetRecipeButtonPanelToggle;
	public ConfirmableButtonComponent ResetRecipeButton;

	#endregion Inspector

	#region Injections

	[Inject]
	public CameraEntities Cameras { get; set; }

	[Inject]
	public StreamSystem StreamSystem { get; set; }

	#endregion Injections

	#region Dependencies

	CameraComponent Camera;
	IGroup stageNavigators;

	#endregion Dependencies

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
		base.Initialize(eventSystem, poolManager, groupFactory);

		stageNavigators = CreateGroup(typeof(StageNavigationComponent));

		ResetRecipeButtonPanelToggle.isOn.Value = false;
	}

	public override void OnEnable() {
		base.OnEnable();

		Cameras.OnAdd().Subscribe(entity => {

			Camera = entity.GetComponent<CameraComponent>();
			// Each distinct camera target is evaluated one frame after it changes.
			Camera.CameraTarget.DistinctUntilChanged().DelayFrame(1).Subscribe(target => {

				var recipe = stageNavigators.Entities.Select(e => e.GetComponent<StageNavigationComponent>())
				.Where(snc => {
					return snc.CurrentStage.Value.Step == Step.Step2 && snc.CurrentStage.Value.Stage == Stage.Stage1
					|| snc.CurrentStage.Value.Step == Step.Step3 && snc.CurrentStage.Value.Stage == Stage.Stage1;
				})
				.FirstOrDefault();
				// With no recipe at Step2 or Step3 of Stage1, the panel hides whatever the camera
				// targets.
				if (recipe == null) {
					ResetRecipeButtonPanelToggle.isOn.Value = false;
					return;
				}

				ResetRecipeButtonPanelToggle.isOn.Value = target.Type.Equals(CameraTargetTag.Overview);

			});
		})
		.AddTo(Disposer);

		ResetRecipeButton.OnPointerClickAsObservable().Select(_ => true)
			.Merge(ResetRecipeButton.ConfirmableToggle.isOn.DistinctUntilChanged())
			.Where(b => b)
			.Subscribe(unused => {

			// This is checked before the flip below, so the first press only arms confirmation and
			// the second press resets and disarms.
			if (ResetRecipeButton.IsConfirming.Value) {
				ResetRecipes();
			}

			ResetRecipeButton.IsConfirming.Value = !ResetRecipeButton.IsConfirming.Value;

			// Clearing the toggle on the next frame lets it fire again, and the false value it
			// emits is dropped by the Where filter above.
			Observable.NextFrame().Where(_ => ResetRecipeButton.ConfirmableToggle.IsOn).Subscribe(_ => {
				ResetRecipeButton.ConfirmableToggle.IsOn = false;
			})
			.AddTo(Disposer)
			.AddTo(ResetRecipeButton.Disposer);

		}).AddTo(Disposer);

		StreamSystem.FoodMenuOpened.Subscribe(_ => {
			ResetRecipes();
		})
		.AddTo(Disposer);
	}

	private void ResetRecipes() {
		ResetRecipeButtonPanelToggle.IsOn = false;
		foreach (var e in stageNavigators.Entities) {
			var preference = e.GetComponent<StageNavigationComponent>();
			preference.CurrentStage.Value = new StepStage(Step.None, Stage.Stage1);
		}
	}
}
