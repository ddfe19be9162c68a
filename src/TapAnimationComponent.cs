/*
 * Holds one string named Trigger and has no logic.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class TapAnimationComponent : AlphaECS.Unity.ComponentBehaviour
{
    public string Trigger;
}
