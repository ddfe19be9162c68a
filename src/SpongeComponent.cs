using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// Width and Height give the sponge's cleaning footprint; particle directions must match the input
/// direction.
/// </summary>
public class SpongeComponent : ComponentBehaviour
{
    public bool IsActive;
    /// <summary>
    /// 海绵宽度
    /// </summary>
    public int Width;

    /// <summary>
    /// 海绵高度
    /// </summary>
    public int Height;

    /// <summary>
    /// 清洁的频率
    /// </summary>
    public float CleanFrequency;

    /// <summary>
    /// 清洁的粒子特效，需要注意方向!方向和输入方向一直
    /// </summary>
    public ParticleSystem[] SpongeParticles;
}
