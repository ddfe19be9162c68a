/*
 * Tags an object with one RecipeType value named RecipeName.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class RecipeTagComponent : AlphaECS.Unity.ComponentBehaviour
{
    public RecipeType RecipeName;
}
