/*
 * Component storing one integer Level, with no range check.
 */
using AlphaECS.Unity;
using AlphaECS;
using UnityEngine;
using UniRx;

public class PepperComponent : AlphaECS.Unity.ComponentBehaviour
{
    public int Level;
}
