/*
 * Holds a customer's ordered recipe, portrait and coin anchors, coin prefab, and whether payment
 * happened.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

public class CustomerComponent : ComponentBehaviour
{
	public	RecipeType			OrderedRecipe;
	public	Transform			PortraitCameraAnchor;
	public	GameObject			CoinPrefab;
	public	Transform			CoinAnchor;
	public	bool				HasPaid;
}
