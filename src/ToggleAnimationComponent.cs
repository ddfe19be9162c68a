/*
 * Holds a toggle name, an IsOn flag and a trigger string.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class ToggleAnimationComponent : AlphaECS.Unity.ComponentBehaviour
{
    public string ToggleName;
    public bool IsOn;
    public string Trigger;
}
