using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Zenject;


/// <summary>
/// Lets a recipe be ordered two ways: by tapping the already selected recipe, or by letting a two
/// second timer run out after a selection button is shown.
/// </summary>
public class RecipeSelectionSystem : SystemBehaviour {

	#region Inspector

	[SerializeField]
	FoodOrderComponent FoodOrderComponent;

	#endregion Inspector

	#region Injections

	[Inject]
	StreamSystem StreamSystem;

	#endregion Injections

	#region Dependencies

	IGroup recipes;
	IGroup foodMenus;
	IGroup selectionButtons;

	#endregion Dependencies

	#region Private State

	IEntity selectedRecipe;

	#endregion Private State

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
		base.Initialize(eventSystem, poolManager, groupFactory);

		recipes = CreateGroup(typeof(RecipeTagComponent), typeof(StageNavigationComponent));
		foodMenus = CreateGroup(typeof(FoodMenuComponent), typeof(Animator));
		selectionButtons = CreateGroup(typeof(CharacterPortraitComponent), typeof(Animator));
	}

	public override void OnEnable() {
		base.OnEnable();

		recipes.OnAdd().Subscribe(entity => {
			var recipe = entity.GetComponent<RecipeTagComponent>();

			// The three frame delay lets menu animator state settle before the transition check
			// reads it.
			recipe.OnPointerClickAsObservable()
				.DelayFrame(3)
				.Subscribe(evt => {

					// if food menu is in transition, don't continue
					if (foodMenus.Entities.Any(e => {
						// Taps are ignored while any food menu is closing or not interactable.
						return e.GetComponent<Animator>().State(FoodMenuLayerInts.BaseLayer) == FoodMenuHashes.Closing
						|| e.GetComponent<Animator>().State(FoodMenuLayerInts.BaseLayer) == FoodMenuHashes.NotInteractable;
					})) {
						return;
					}

					// if you have a previously selected recipe that isn't going to be deselected
					if (selectedRecipe != null && selectedRecipe != entity) {
						// if the selected recipe is already being customized, don't continue
						var preference = selectedRecipe.GetComponent<StageNavigationComponent>();
						var currentStepStage = preference.CurrentStage.Value;
						// Switching is blocked once the current recipe has left the None/None
						// stage, so a recipe being customised keeps its selection.
						if (!(currentStepStage.Step == Step.None
							&& preference.CurrentStage.Value.Stage == Stage.Stage1)) {
							return;
						}
					} else if (selectedRecipe == entity) {
						// tapping the selected recipe a second time orders it
						OrderRecipe();
						return;
					} else {
						EventSystem.Publish(new AudioEvent { EventName = "menu/characterPop/open", Options = new AudioOptions { PlayType = PlayType.Play, PlayDuringFade = true } });
					}

					// this recipe is now selected, and if tapped a second time will be ordered
					EventSystem.Publish(new RecipeSelectedEvent(recipe.transform));
					// Selection is stored only after the event is published, so a second tap on
					// this entity reaches the ordering branch.
					selectedRecipe = entity;
				})
				.AddTo(recipe.Disposer)
				.AddTo(Disposer);
		})
		.AddTo(Disposer);

		// when the food menu opens or closes, clear selected recipe
		foodMenus.OnAdd().Subscribe(entity => {
			var menu = entity.GetComponent<FoodMenuComponent>();
			// Only the transition to closed clears the selection; repeated true values are
			// dropped.
			menu.IsClosed.DistinctUntilChanged().Where(b => b).Subscribe(_ => {
				selectedRecipe = null;
			})
			.AddTo(Disposer)
			.AddTo(menu.Disposer);
		})
		.AddTo(Disposer);

		EventSystem.OnEvent<FoodMenuPageTurnedEvent>().Subscribe(_ => {
			selectedRecipe = null;
		})
		.AddTo(Disposer);

		// One timer is shared by all selection buttons, so each new start replaces the previous
		// one.
		System.IDisposable recipeTimer = null;
		var timerTime = System.TimeSpan.FromSeconds(2.0);

		// when a selection button becomes visible, interrupts timer and a new timer is started
		// when it's hidden, and no buttons are visible, timer is disposed
		selectionButtons.OnAdd().Subscribe(entity => {
			var recipe = entity.GetComponent<CharacterPortraitComponent>();
			var animator = entity.GetComponent<Animator>();

			// A button becoming visible or any new selection restarts the two second countdown;
			// throttling merges both signals arriving in the same frame into one restart.
			recipe.SpriteRenderer.OnBecameVisibleAsObservable().Select(_ => true)
			.Merge(EventSystem.OnEvent<RecipeSelectedEvent>().Select(_ => true))
			.ThrottleFirstFrame(1)
			.Subscribe(_ => {

				if (recipeTimer != null) {
					recipeTimer.Dispose();
				}

				recipeTimer = Observable.Timer(timerTime).Subscribe(_2 => {
					OrderRecipe();
				})
				.AddTo(Disposer);
			})
			.AddTo(Disposer)
			.AddTo(recipe.Disposer);

			recipe.SpriteRenderer.OnBecameInvisibleAsObservable().Select(_ => true)
			.Merge(
				EventSystem.OnEvent<AnimatorStateEvent>()
				.Where(evt => evt.Animator == animator && evt.State == 0 && evt.PathHash == CharacterPortraitStates.Minimizing)
				.Select(_ => true)
			)
			.ThrottleFirstFrame(1)
			.ObserveOnMainThread()
			.Subscribe(_ => {
				// The timer is only cancelled when no selection button is visible at all.
				if (selectionButtons.Entities.All(e => !e.GetComponent<CharacterPortraitComponent>().SpriteRenderer.isVisible)) {
					if (recipeTimer != null) {
						recipeTimer.Dispose();
					}
				}
			})
			.AddTo(Disposer)
			.AddTo(recipe.Disposer);
		})
		.AddTo(Disposer);
	}

	/// <summary>
	/// Does nothing without a selection and clears the selection afterwards, so the timer and a
	/// second tap cannot order the same recipe twice.
	/// </summary>
	private void OrderRecipe() {
		if (selectedRecipe == null) {
			return;
		}

		// change the recipe to its ordered state, then move on to modifying it
		var preference = selectedRecipe.GetComponent<StageNavigationComponent>().Preference;
		// Requires the preference to have at least two stages; index 1 is the stage entered after
		// ordering.
		var secondStageStep = preference.Stages[1];
		selectedRecipe.GetComponent<StageNavigationComponent>().CurrentStage.Value = new StepStage(secondStageStep.Step, secondStageStep.Stage);

		// create an order ticket, which will contain the food as it is being modified
		var ticket = PrefabFactory.Instantiate(
			FoodOrderComponent.DishPrefab, FoodOrderComponent.transform, true);
		ticket.GetComponent<DishComponent>().Recipe = selectedRecipe.GetComponent<RecipeTagComponent>().RecipeName;
		EventSystem.Publish(new AudioEvent { EventName = "uiClick", Options = new AudioOptions { PlayType = PlayType.Play, PlayDuringFade = true } });
		EventSystem.Publish(new RecipeOrderedEvent { Recipe = selectedRecipe, Dish = ticket.transform });
		selectedRecipe = null;
	}
}
