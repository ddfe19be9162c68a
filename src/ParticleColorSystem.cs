/*
 * Keeps particle start colors in step with a reactive color on ParticleColorComponent. Each added
 * entity gets a subscription that writes every distinct gradient value to all of the component's
 * particle systems.
 */
using System;
using UnityEngine;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;

public class ParticleColorSystem : SystemBehaviour
{
    IGroup ParticleColorEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        ParticleColorEntities = CreateGroup(typeof(ParticleColorComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ParticleColorEntities.OnAdd().Subscribe(entity =>
        {
            var particleColorComponent = entity.GetComponent<ParticleColorComponent>();
            
            // DistinctUntilChanged skips repeats of the same gradient. The subscription ends when
            // either the system's Disposer or the component's Disposer is disposed.
            particleColorComponent.Color.DistinctUntilChanged().Subscribe(minMaxGradient =>
            {
                for (int i = 0; i < particleColorComponent.Particles.Length; ++i)
                {
                    ParticleSystem.MainModule main = particleColorComponent.Particles[i].main;

                    // Only the Color and TwoColors modes are copied; any other mode leaves each
                    // system's startColor as it was.
                    switch (minMaxGradient.Mode)
                    {
                        case ParticleSystemGradientMode.Color:
                            main.startColor = new ParticleSystem.MinMaxGradient(minMaxGradient.Color);
                            break;
                        case ParticleSystemGradientMode.TwoColors:
                            main.startColor = new ParticleSystem.MinMaxGradient(minMaxGradient.ColorMin, minMaxGradient.ColorMax);
                            break;
                    }
                }
            }).AddTo(Disposer).AddTo(particleColorComponent.Disposer);
        }).AddTo(Disposer);
    }
}
