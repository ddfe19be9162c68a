/*
 * Component holding an integer reactive Level that starts at zero.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class LevelUpComponent : AlphaECS.Unity.ComponentBehaviour
{
    public IntReactiveProperty Level = new IntReactiveProperty();
}
