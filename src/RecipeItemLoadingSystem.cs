/*
 * Instantiates the prefab list for the ordered recipe type when a recipe starts, and destroys all
 * such instances when a recipe completes or restarts. The recipe type comes from the latest
 * RecipeOrderedEvent and starts as pasta. Each type is instantiated at most once until the next
 * clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using AlphaECS;
using UniRx;
using UnityEngine;
using Zenject;

public class RecipeItemLoadingSystem : SystemBehaviour
{
	public List<GameObject> PastaItems = new List<GameObject>();
	public List<GameObject> PizzaItems = new List<GameObject>();
	public List<GameObject> SaladItems = new List<GameObject>();
	public List<GameObject> SandwichItems = new List<GameObject>();
	public List<GameObject> WokItems = new List<GameObject>();

	/// <summary>
	/// Holds the instances for each recipe type; a key being present means that type is already
	/// loaded.
	/// </summary>
	private Dictionary<RecipeType, List<GameObject>> InstantiatedItems =
        new Dictionary<RecipeType, List<GameObject>>();

	[Inject]
	private StreamSystem StreamSystem { get; set; }

	public override void OnEnable()
	{
		base.OnEnable();

		// Captured by both subscriptions, so the start handler uses whichever recipe was ordered
		// last.
		var recipeType = RecipeType.Pasta;

        EventSystem.OnEvent<RecipeOrderedEvent>()
            .Subscribe((RecipeOrderedEvent e) =>
            {
				recipeType = e.Recipe.GetComponent<RecipeTagComponent>().RecipeName;
            })
            .AddTo(Disposer);

        StreamSystem.RecipeStartedAndFaded
        	.Where(e => e != null)
			.Subscribe((_) => 
			{
				if (InstantiatedItems.ContainsKey(recipeType))
					return;

				List<GameObject> recipeItems = null;

				if (recipeType == RecipeType.Pasta)
					recipeItems = PastaItems;

				if (recipeType == RecipeType.Pizza)
					recipeItems = PizzaItems;

				if (recipeType == RecipeType.Salad)
					recipeItems = SaladItems;

				if (recipeType == RecipeType.Sandwich)
					recipeItems = SandwichItems;

				if (recipeType == RecipeType.Wok)
					recipeItems = WokItems;

				// The key is added before instantiation so the loop can append each instance,
				// parented under this system, to its list.
				InstantiatedItems.Add(recipeType, new List<GameObject>());

				recipeItems.ForEachRun(prefab => 
				{
					var instantiatedItem = PrefabFactory.Instantiate(prefab, transform);
					InstantiatedItems[recipeType].Add(instantiatedItem);
				});
			})
			.AddTo(Disposer);	

        StreamSystem.RecipeCompletedAndFaded
			.Merge(StreamSystem.RecipeRestartedAndFaded)
        	.Where(e => e != null)
			.Subscribe((_) => 
			{
				foreach (var kvp in InstantiatedItems)
				{
					kvp.Value.ForEachRun(go => 
					{
						Destroy(go);
					});
				}

				// Clearing lets the next start instantiate fresh items.
				InstantiatedItems.Clear();
			})
			.AddTo(Disposer);			
	}	
}
