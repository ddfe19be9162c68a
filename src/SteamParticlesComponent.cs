/*
 * Defines a serializable pair of a particle system and a parent Transform. It also defines a
 * component with a container type, an overall particle system, an individual count and a reactive
 * current quantity, with StartingQuantity 20 and FadeOutSpeed 0.05 by default.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using System;
using UniRx;

[Serializable]
public class IndividualSteam {
    public ParticleSystem Particle;
    public Transform Parent;
}

public class SteamParticlesComponent : AlphaECS.Unity.ComponentBehaviour {
    public SteamContainerType Type;
    public ParticleSystem OverallParticle;

    public int CurrentIndividualCount;
    public FloatReactiveProperty CurrentQuantity = new FloatReactiveProperty();

    public float StartingQuantity = 20.0f;
    public float FadeOutSpeed = 0.05f;
}
