/*
 * Tags an object with a single FoodType value.
 */
using AlphaECS.Unity;
using UnityEngine;

public class FoodTypeComponent : ComponentBehaviour
{
	public FoodType Type;
}
