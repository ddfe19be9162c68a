/*
 * Holds a dish's recipe, a readiness flag that starts false, ingredient transforms, a reactive
 * collection of its parts, the part prefab, and four taste levels that start at 0.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using System.Collections.Generic;

/// <summary>
/// Dish component.
/// </summary>
public class DishComponent : ComponentBehaviour 
{
    public RecipeType Recipe;
	public BoolReactiveProperty IsReady = new BoolReactiveProperty(false);
	public List<Transform> Ingredients;
	/// <summary>
	/// Unlike the plain Ingredients list, this collection raises add and remove notifications.
	/// </summary>
	public ReactiveCollection<DishPartComponent> DishParts = new ReactiveCollection<DishPartComponent>();

    public GameObject DishPartPrefab;

    public IntReactiveProperty SpicyLevel = new IntReactiveProperty();
    public IntReactiveProperty PepperLevel = new IntReactiveProperty();
    public IntReactiveProperty SourLevel = new IntReactiveProperty();
    public IntReactiveProperty SaltyLevel = new IntReactiveProperty();
}
