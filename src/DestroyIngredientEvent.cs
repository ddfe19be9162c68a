/*
 * Carries the GameObject passed to its constructor; this class itself destroys nothing.
 */
using UnityEngine;

public class DestroyIngredientEvent
{
    public GameObject Ingredient;

	public DestroyIngredientEvent(GameObject ingredient)
	{
		Ingredient = ingredient;
	}
}
