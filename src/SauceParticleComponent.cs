/*
 * Defines a record of a particle system, the object it hit and a collision count. It also defines
 * a component with a prefab, a Culling fraction limited to 0 to 1, a WarmUpCount of 30, IsCopy and
 * CanMix flags, and a reactive collection of those records.
 */
using System;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;

public class SauceParticle
{
    public ParticleSystem Origin;
    public GameObject HitObject;
    public int CollisionCount;

    /// <summary>
    /// The collision count always starts at zero for a new record.
    /// </summary>
    public SauceParticle (ParticleSystem part, GameObject col)
    {
        this.Origin = part;
        this.HitObject = col;
        CollisionCount = 0;
    }
}

public class SauceParticleComponent : AlphaECS.Unity.ComponentBehaviour
{
    public GameObject Prefab;
    [Range(0, 1)]
    public float Culling = 0.5f;
    public int WarmUpCount = 30;
    public bool IsCopy = true;
    public bool CanMix = true;

    public ReactiveCollection<SauceParticle> Particles = new ReactiveCollection<SauceParticle>();
}
