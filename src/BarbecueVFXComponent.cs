/*
 * Holds a reference to the barbecue smoke particle system.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 处理烧烤车的特效
/// </summary>
public class BarbecueVFXComponent : ComponentBehaviour
{
    public ParticleSystem SmokeParticle;
}
