/*
 * Holds an integer Index and an offset vector for a character portrait.
 */
using AlphaECS.Unity;
using UnityEngine;

public class RecipeContainerComponent : AlphaECS.Unity.ComponentBehaviour
{
    public int Index;
    public Vector3 CharacterPortraitOffset;
}
