/*
 * Component with no members; only its type can carry meaning.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class SimpleIngredientComponent : AlphaECS.Unity.ComponentBehaviour
{
}
