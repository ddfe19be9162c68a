/*
 * Holds a reactive integer Index and an offset vector for a character portrait.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;

public class RecipeAnchorComponent : AlphaECS.Unity.ComponentBehaviour
{
    public UniRx.IntReactiveProperty Index;
    public Vector3 CharacterPortraitOffset;
}
