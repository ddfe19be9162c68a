/*
 * Component holding a single integer Level and no logic.
 */
using AlphaECS.Unity;
using AlphaECS;
using UnityEngine;
using UniRx;

public class SpicyComponent : AlphaECS.Unity.ComponentBehaviour
{
    public int Level;
}
