/*
 * Holds surface and bottom particle counts and prefabs, two pools that map particle systems to
 * objects, temperature, water and absorb links, and two particle arrays.
 */
using UnityEngine;
using AlphaECS.Unity;
using System.Collections.Generic;

/// <summary>
/// 根据容器中的水量，决定蒸发速率
/// </summary>
public class HotFluidParticleComponent: ComponentBehaviour
{
    public int SurfaceParticleNum;
    public GameObject SurfaceParticlePrefab;

    public int BottomParticleNum;
    public GameObject BottomParticlePrefab;

    /// <summary>
    /// Both pools start empty. Each ParticleSystem key can appear only once, so adding the same
    /// system twice throws.
    /// </summary>
    public Dictionary<ParticleSystem, GameObject> SurfaceParticlePool = new Dictionary<ParticleSystem, GameObject>();
    public Dictionary<ParticleSystem, GameObject> BottomParticlePool = new Dictionary<ParticleSystem, GameObject>();

    public TemperatureComponent Temperature;
    public WaterComponent Water;
    public AbsorbComponent Absorb;

    public ParticleSystem[] StaticParticles;
    /// <summary>
    ///粒子特效的强度、频率随容器水量而变
    /// </summary>
    public ParticleSystem[] LifeTimeSizeParticles;
}
