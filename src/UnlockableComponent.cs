/*
 * Holds a reactive IsUnlocked flag that starts false.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class UnlockableComponent : AlphaECS.Unity.ComponentBehaviour
{
    public BoolReactiveProperty IsUnlocked = new BoolReactiveProperty();
}
