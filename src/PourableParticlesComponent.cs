/*
 * Holds pouring state: a drip particle prefab, a LayerMask, a WarmUp flag that defaults to true, a
 * reactive target Transform, a hidden reactive ParticleSystem and a CompositeDisposable for pour
 * subscriptions.
 */
using AlphaECS;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using AlphaECS.Unity;

public class PourableParticlesComponent : AlphaECS.Unity.ComponentBehaviour
{
    public GameObject DripdownParticle;
    /// <summary>
    /// FormerlySerializedAs loads values saved under the old name layerMask into LayerMask;
    /// removing it would reset them.
    /// </summary>
    [FormerlySerializedAs("layerMask")]
    public LayerMask LayerMask;
    public bool WarmUp = true;

    public TransformReactiveProperty Target = new TransformReactiveProperty();
    [HideInInspector]
    public ReactiveProperty<ParticleSystem> Particle = new ReactiveProperty<ParticleSystem>();

    public CompositeDisposable PourDisposer = new CompositeDisposable();
}
