using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// 用于管理压力锅内压变化
/// </summary>
public class PotWaterComponent : ComponentBehaviour
{
    /// <summary>
    /// Water starts at 0.12 and fills at 0.01 per step; steam needs a level of at least 0.35.
    /// </summary>
    public Animator Animator;
    /// <summary>
    /// 壶里水的容器
    /// </summary>
    public Transform WaterContainer;
    public WaterComponent Water;

    /// <summary>
    /// 水流
    /// </summary>
    public GameObject WaterFlow;
    /// <summary>
    /// The fluid transform shown while water flows.
    /// </summary>
    public Transform WaterFluid;
    /// <summary>
    /// 压力锅蒸发水蒸气
    /// </summary>
    public ParticleSystem WaterParticle;
    /// <summary>
    /// The temperature component that drives the steam.
    /// </summary>
    public GameObject SteamParticle;
    public TemperatureComponent Temperature;
    /// <summary>
    /// 水开始的数量
    /// </summary>
    public float WaterStartVolume = 0.12F;
    /// <summary>
    /// 开水的最低线
    /// </summary>
    public float SteamPointOffset = 0.35F;

    /// <summary>
    /// 水倒入的速度
    /// </summary>
    public float WaterFlowSpeed = 0.01F;
}
