/*
 * For each recipe item, waits for the first recipe entity with the same recipe name. It then
 * publishes an enabler preference change whenever that recipe's level changes or the item's first
 * animator is enabled. Reaching the required level picks from ActivePreferences, otherwise from
 * DeactivePreferences. The published preference is the first one whose first enablable type
 * matches the item's first preference type.
 */
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class ShowRecipeProgressSystem : SystemBehaviour
{
	public EnablerPreferenceReactiveProperty[] ActivePreferences;
	public EnablerPreferenceReactiveProperty[] DeactivePreferences;
	private AlphaECS.IGroup Recipes;
	private AlphaECS.IGroup RecipeItems;

	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		Recipes = CreateGroup(typeof(LevelUpComponent), typeof(RecipeTagComponent), typeof(PlayerDataComponent));
		RecipeItems = CreateGroup(typeof(RecipeTagComponent), typeof(LevelRequirementComponent), typeof(EnablableComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		RecipeItems.OnAdd().Subscribe(entity =>
		{
			var levelRequirement = entity.GetComponent<LevelRequirementComponent>();
			var enablableComponent = entity.GetComponent<EnablableComponent>();
			var recipeType = entity.GetComponent<RecipeTagComponent>();

			// FirstOrDefault ends the wait after one matching recipe, so a single recipe entity
			// drives each item.
			Recipes.OnAdd().Where(e => e.GetComponent<RecipeTagComponent>().RecipeName == recipeType.RecipeName).FirstOrDefault()
			.Subscribe(e =>
			{
				var levelUp = e.GetComponent<LevelUpComponent>();

				Observable.Merge(
					levelUp.Level.DistinctUntilChanged().StartWith(levelUp.Level.Value),
					enablableComponent.Animators[0].OnEnableAsObservable().Select(_ => levelUp.Level.Value))
				.Subscribe(level =>
				{
					// With RequiredLevel 3, level 3 takes the active list and level 2 the deactive
					// one.
					if (level >= levelRequirement.RequiredLevel)
					{
						foreach (UniRx.EnablerPreferenceReactiveProperty preference in ActivePreferences)
						{
							if (preference.Value.Enablables[0].Type == enablableComponent.Preference.Types[0].EnablableType)
							{
								EventSystem.Publish(new EnablerPreferenceChangedEvent(preference));
								break;
							}
						}
					}
					else
					{
						foreach (UniRx.EnablerPreferenceReactiveProperty preference in DeactivePreferences)
						{
							if (preference.Value.Enablables[0].Type == enablableComponent.Preference.Types[0].EnablableType)
							{
								EventSystem.Publish(new EnablerPreferenceChangedEvent(preference));
								break;
							}
						}
					}
				}).AddTo(Disposer).AddTo(enablableComponent.Disposer).AddTo(levelUp.Disposer);
			}).AddTo(Disposer).AddTo(enablableComponent.Disposer);
		}).AddTo(Disposer);
	}
}
