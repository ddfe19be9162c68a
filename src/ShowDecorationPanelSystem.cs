/*
 * Drives the decoration panel and its tray in response to order, recipe and food-menu events. The
 * panel stays hidden until the first meal has finished, then shows on order-ready or food-menu
 * close and hides on a recipe order or food-menu open. The first time it shows, a timed
 * demonstration opens and closes the tray and saves a preference flag. Later enables read that
 * flag and skip the first-meal wait.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class ShowDecorationPanelSystem : SystemBehaviour
{
	[Inject] StageToggleEntities StageToggleEntities { get; set; }

	public GameObject RayWall;
	public GameObject UISmokeParticle;

	/// <summary>
	/// Both flags start true unless the shared first-meal preference is above zero.
	/// isFirstEatingMeal blocks the panel until a meal finishes, and isFirstPopupDecorationPanel
	/// gates the one-time tray demonstration.
	/// </summary>
	bool isFirstEatingMeal;
	bool isFirstPopupDecorationPanel;

	IObservable<EnablerPreferenceChangedEvent> OnFoodMenuOpen;
	IObservable<EnablerPreferenceChangedEvent> OnFoodMenuClose;

	const string DecorationPanel = "DecorationPanel";
	const string DecorationTray = "DecorationPanel/Tray";

	float duration = 0.5f;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		// Passes preference changes in which any enablable is the food menu being maximized, and
		// rejects a null preference. The close stream below makes the same test for minimizing.
		OnFoodMenuOpen = EventSystem
			.OnEvent<EnablerPreferenceChangedEvent>()
			.Where(e =>
			{
				if (e.Preference.Value == null) return false;

				foreach (var enablable in e.Preference.Value.Enablables)
				{
					if (enablable.Type == EnablableType.FoodMenu && enablable.Command == AnimatorCommands.Maximizing)
						return true;
				}

				return false;
			});

		OnFoodMenuClose = EventSystem
			.OnEvent<EnablerPreferenceChangedEvent>()
			.Where(e =>
			{
				if (e.Preference.Value == null) return false;

				foreach (var enablable in e.Preference.Value.Enablables)
				{
					if (enablable.Type == EnablableType.FoodMenu && enablable.Command == AnimatorCommands.Minimizing)
						return true;
				}

				return false;
			});
	}

	public override void OnEnable()
	{
		base.OnEnable();

		var decorationPanelAsync = StageToggleEntities.GetStageToggleAsync(DecorationPanel, true);
		var decorationPanelMoveAsync = StageToggleEntities.GetStageToggleAsync(DecorationTray, true);

		isFirstEatingMeal = !(PlayerPrefs.HasKey(DecorationParameters.IsFirstEatingMeal) && PlayerPrefs.GetInt(DecorationParameters.IsFirstEatingMeal) > 0);
		isFirstPopupDecorationPanel = isFirstEatingMeal;

		UISmokeParticle.SetActive(false);
		RayWall.SetActive(false);

		// Runs once both toggles are available. The selector sets up subscriptions, and its true
		// result only satisfies CombineLatest.
		decorationPanelAsync.CombineLatest(decorationPanelMoveAsync, (decorationPanel, panelMove) =>
			{
				var decorationPanelAnimator = decorationPanel.GetComponent<Animator>();

				panelMove.isOn
				.DistinctUntilChanged()
				.Subscribe(isOn =>
				{
					// The panel shows its hint while the tray is closed and stops hinting when the
					// tray opens.
					decorationPanelAnimator.SetBool(AnimatorParameters.IsHinting, !isOn);
				}).AddTo(Disposer).AddTo(decorationPanel.Disposer).AddTo(panelMove.Disposer);

				Observable
					.Merge(EventSystem.OnEvent<ReadyToOrderEvent>().Select(_ => true), OnFoodMenuClose.Select(_ => true))
					.Where(_ => !isFirstEatingMeal && UISmokeParticle != null && RayWall != null)
					.Subscribe(useless =>
				{
					RayWall.SetActive(true);
					decorationPanel.IsOn = true;

					// First popup only: smoke shows, the tray opens after 2 s and closes 1.5 s
					// later (from t = 2 s to t = 3.5 s). The saved preference makes later enables
					// skip both the first-meal wait and this demonstration.
					if (isFirstPopupDecorationPanel)
					{
						UISmokeParticle.SetActive(true);

						Observable.Timer(System.TimeSpan.FromSeconds(2f)).Subscribe(unused =>
						{
							panelMove.IsOn = true;

							Observable.Timer(System.TimeSpan.FromSeconds(1.5f)).Subscribe(_ =>
							{
								panelMove.IsOn = false;
							}).AddTo(Disposer).AddTo(decorationPanel.Disposer).AddTo(panelMove.Disposer);
						}).AddTo(Disposer).AddTo(decorationPanel.Disposer).AddTo(panelMove.Disposer);

						isFirstPopupDecorationPanel = false;
						PlayerPrefs.SetInt(DecorationParameters.IsFirstEatingMeal, 1);
					}
				}).AddTo(Disposer);

				Observable
					.Merge(EventSystem.OnEvent<RecipeOrderedEvent>().Select(_ => true), OnFoodMenuOpen.Select(_ => true))
					.Where(_ => UISmokeParticle != null && RayWall != null)
					.Subscribe(unused =>
				{
					panelMove.IsOn = false;
					RayWall.SetActive(false);
					UISmokeParticle.SetActive(false);
					// The tray closes at once, and the panel itself closes after duration, 0.5 s.
					Observable.Timer(System.TimeSpan.FromSeconds(duration)).Subscribe(_ => decorationPanel.IsOn = false)
					.AddTo(Disposer)
					.AddTo(decorationPanel.Disposer);
				}).AddTo(Disposer);

				EventSystem.OnEvent<FinishedEatingMealEvent>()
					.SelectMany((FinishedEatingMealEvent evt) => evt.IsBlocked.DistinctUntilChanged().Where(isBlocked => !isBlocked).FirstOrDefault())
					.TakeWhile(_ => isFirstEatingMeal)
					.Subscribe(_ =>
				{
					isFirstEatingMeal = false;
				}).AddTo(Disposer);

				return true;
			})
			.Subscribe()
			.AddTo(Disposer);
	}
}
