/*
 * Component that exposes one Transform reference named TappableArea and has no logic.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;

public class CookingPanelComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Transform TappableArea;
}
