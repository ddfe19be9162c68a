/*
 * Holds the water transform as a reactive property, plus speed, up-down range and buoyancy
 * intensity tuning values.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 用于保持食材与水面的浮力平滑
/// </summary>
public class BuoyancyComponent : ComponentBehaviour
{
    public TransformReactiveProperty Water;

    public float Speed = 3;
    public float UpDownScope = 0.15f;

    public float BuoyantIntensity = 0.12f;
}
