/*
 * Holds a reactive temperature, heating and cooling speeds, and a maximum that defaults to 1.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 用于管理冷热程度的计算
/// </summary>
public class TemperatureComponent : ComponentBehaviour
{
    /// <summary>
    /// 温度
    /// </summary>
    public FloatReactiveProperty Temperature;

    public float HeatingSpeed = 1;
    public float CoolingSpeed = 0.2f;

    public float MaxTemperature = 1;
}
