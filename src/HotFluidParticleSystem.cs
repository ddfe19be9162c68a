/*
 * Drives the heat effects of hot-fluid entities. Each entity with a HotFluidParticleComponent is
 * paired with every camera entity, including cameras added earlier, and each pair gets its own
 * subscriptions. Temperature starts and stops the static particles and scales their emission, size
 * and lifetime. Absorbed objects borrow surface or bottom particles from two pools, chosen by
 * where their bounds sit against the water level. The pools are filled when the camera targets the
 * stove and hidden otherwise. Every subscription ends with the system's Disposer, and most also
 * end with the entity's view.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;
using Vector3 = UnityEngine.Vector3;
using Object = UnityEngine.Object;

/// <summary>
/// An ECS system; the group must be created in Initialize before OnEnable wires up the streams.
/// </summary>
public class HotFluidParticleSystem : SystemBehaviour
{
    /// <summary>
    /// Its Performance value decides whether the authored particle counts are kept or cut to one.
    /// </summary>
    [Inject] public QualitySettingsSystem QualitySettingsSystem { get; set; }
    
    [Inject] CameraEntities cameraGroup;

    /// <summary>
    /// Assigned in Initialize; OnEnable reads it, so it must not run before Initialize.
    /// </summary>
    private IGroup hotFluidParticles;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        hotFluidParticles = CreateGroup(typeof(HotFluidParticleComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        
        // The first surface particle is switched off at once after cooling, then one more per
        // interval.
        var particleDisablingDelay = TimeSpan.FromSeconds(0);
        var particleDisablingInterval = StaticVariables.TS_0_25;
        
        // Replay caches every camera add, so a particle entity added later still receives the
        // cameras already present. Connect starts that caching now rather than at the first
        // subscriber.
        var cameraEntities = cameraGroup.OnAdd().Replay();
        cameraEntities.Connect().AddTo(Disposer);
        // SelectMany runs the body below once per particle-entity and camera-entity pair. The
        // empty Subscribe at the end only keeps the chain alive.
        hotFluidParticles.OnAdd().SelectMany(entity => cameraEntities.Select(cameraEntity =>
        {
            var hotFluidParticle = entity.GetComponent<HotFluidParticleComponent>();
            var view = entity.GetComponent<ViewComponent>();

            var camera = cameraEntity.GetComponent<CameraComponent>();

            // The authored counts are captured before the quality subscription overwrites them, so
            // a return to High restores them.
            var startBottomParticleNum = hotFluidParticle.BottomParticleNum;
            var startSurfaceParticleNum = hotFluidParticle.SurfaceParticleNum;
            
            // StartWith applies the current setting immediately. Below High, both counts become 1.
            // Pools that are already larger are not shrunk, because the pool fill further down
            // only adds entries.
            this.QualitySettingsSystem.Performance.DistinctUntilChanged().StartWith(this.QualitySettingsSystem.Performance.Value).Subscribe(performance =>
            {
                hotFluidParticle.BottomParticleNum = performance >= DevicePerformance.High ? startBottomParticleNum : 1;
                hotFluidParticle.SurfaceParticleNum = performance >= DevicePerformance.High ? startSurfaceParticleNum : 1;
            }).AddTo(Disposer);

            // The module structs write through to their particle systems. The baseline rate,
            // lifetime and size are captured once, so each temperature change scales from the
            // authored values instead of compounding.
            var emissions = hotFluidParticle.StaticParticles.Select(p => p.emission).ToArray();
            var rates = emissions.Select(e => e.rateOverTime.constant).ToArray();
            var mains = hotFluidParticle.LifeTimeSizeParticles.Select(p => p.main).ToArray();
            var lifeTimes = mains.Select(m => m.startLifetime).ToArray();
            var sizes = mains.Select(m => m.startSize).ToArray();

            // This is closure state per pair: the pending combing timer and the last temperature
            // seen.
            IDisposable particleDisablingSequence = null;
            var previousTemperature = 0f;
            hotFluidParticle.Temperature.Temperature.DistinctUntilChanged().Subscribe(temperature =>
            {
                // Any combing still running is cancelled, so reheating part-way stops the
                // remaining deactivations.
                particleDisablingSequence?.Dispose();
                
                // Stop start
                if (previousTemperature == 0f && temperature > 0)
                {
                    // previousTemperature starts at 0, so the first positive temperature also
                    // plays the static particles.
                    hotFluidParticle.StaticParticles.ForEachRun(ps => ps.Play());
                }
                else if (temperature == 0f && previousTemperature > 0)
                {
                    // On cooling to zero, every bottom particle is hidden at once, while the
                    // surface particles are combed off one per tick.
                    hotFluidParticle.StaticParticles.ForEachRun(ps => ps.Stop());
                    hotFluidParticle.BottomParticlePool.ForEachRun(kvp => kvp.Key.gameObject.SetActive(false));
                    
                    #region Surface Particle Combing
                    
                    // index walks the pool in enumeration order. Take(startNum) limits the ticks
                    // to the pool size at cooling time, and the count check skips indexes beyond
                    // the current size.
                    var index = 0;
                    var startNum = hotFluidParticle.SurfaceParticlePool.Count;
                    particleDisablingSequence = Observable.Timer(particleDisablingDelay, particleDisablingInterval)
                        .Take(startNum)
                        .Subscribe(_ =>
                        {
                            if (index < hotFluidParticle.SurfaceParticlePool.Count)
                            {
                                hotFluidParticle.SurfaceParticlePool.ElementAt(index).Key.gameObject.SetActive(false);
                            }
                            index++;
                        }).AddTo(Disposer);
                    
                    #endregion
                }

                // Example: temperature 50 with MaxTemperature 100 gives 0.5, which halves the
                // rates and gives a size scalar of 0.75 and a lifetime scalar of 1.5. At 0,
                // emission is zero, sizes are halved and lifetimes doubled. At the maximum, both
                // match the baseline.
                var temperatureScalar = temperature / hotFluidParticle.Temperature.MaxTemperature;
                for (int i = 0; i < emissions.Length; i++)
                {
                    var emission = emissions[i];
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(rates[i] * temperatureScalar);
                }
                
                // Size scale as temp up
                var sizeScalar = .5f + temperatureScalar * 0.5f;
                // Lifetime scale as temp up
                var lifeTimeScalar = 2f - temperatureScalar;
                for (int i = 0; i < mains.Length; i++)
                {
                    var main = mains[i];
                    // Lifetime and size are rebuilt from the baseline's constantMin and
                    // constantMax as a two-constant range.
                    main.startLifetime = new ParticleSystem.MinMaxCurve(
                        lifeTimes[i].constantMin * lifeTimeScalar, lifeTimes[i].constantMax * lifeTimeScalar);
                    main.startSize = new ParticleSystem.MinMaxCurve(
                        sizes[i].constantMin * sizeScalar, sizes[i].constantMax * sizeScalar);
                }

                // Updated last, so the start and stop checks above compare against the previous
                // value.
                previousTemperature = temperature;
            }).AddTo(Disposer).AddTo(view.Disposer);
            
            // Each newly absorbed object is tracked so a particle can follow it.
            hotFluidParticle.Absorb.Items.ObserveAdd().Select(e => e.Value).Subscribe(g =>
            {
                var meshRenderer = g.GetComponentInChildren<MeshRenderer>();
                // Objects without a MeshRenderer in their hierarchy never get particles.
                if (meshRenderer == null)
                {
                    return;
                }
                // The position is polled every frame and the handler fires only on change.
                // Tracking ends once the object is destroyed or leaves Absorb.Items.
                g.transform.ObserveEveryValueChanged(t => t.position).TakeWhile(_ => g != null && hotFluidParticle.Absorb.Items.Contains(g)).Subscribe(_ =>
                {
                    // While the fluid is cold, assignments are left untouched; no particle is
                    // moved or freed.
                    if (hotFluidParticle.Temperature.Temperature.Value <= 0)
                    {
                        return;
                    }
                    
                    var gTop = meshRenderer.bounds.center.y + meshRenderer.bounds.extents.y;
                    var gBottom = meshRenderer.bounds.center.y - meshRenderer.bounds.extents.y;
                    // These find the particles already bound to this object, if any; a null result
                    // means no binding.
                    var surfaceParticle = hotFluidParticle.SurfaceParticlePool.Where(p => p.Value == g)
                        .Select(p => p.Key).FirstOrDefault();
                    var bottomParticle = hotFluidParticle.BottomParticlePool.Where(p => p.Value == g)
                        .Select(p => p.Key).FirstOrDefault();

                    #region Activate BottomParticle and SurfaceParticle separately

                    // This is the surface band: the top is above the level and the bottom is less
                    // than one half-height below... rather, below the level plus one half-height.
                    // Example: level 1.0 and half-height 0.2. A center at 1.1 gives top 1.3 and
                    // bottom 0.9, which is surface. A center at 1.5 gives bottom 1.3, not below
                    // 1.2, so the object falls to the final else and loses its particles.
                    if (gTop > hotFluidParticle.Water.LevelHeight)
                    {
                        if (gBottom < hotFluidParticle.Water.LevelHeight + meshRenderer.bounds.extents.y)
                        {
                            if (surfaceParticle == null)
                            {
                                // A free slot is one whose value is null.
                                surfaceParticle = hotFluidParticle.SurfaceParticlePool.Where(p => p.Value == null)
                                    .Select(p => p.Key).FirstOrDefault();
                            }
                            if (surfaceParticle == null)
                            {
                                // With the pool exhausted, the object gets nothing now; it is
                                // retried on its next position change.
                                return;
                            }
                            if (!surfaceParticle.gameObject.activeSelf)
                            {
                                surfaceParticle.gameObject.SetActive(true);
                            }
                            
                            // Binding the slot to g lets later frames and the removal handler find
                            // it.
                            hotFluidParticle.SurfaceParticlePool[surfaceParticle] = g;
                            surfaceParticle.transform.position = meshRenderer.bounds.center;
                            var shape = surfaceParticle.shape;
                            // The emitter radius is the smallest half-extent of the bounds.
                            shape.radius = Mathf.Min(meshRenderer.bounds.extents.x, Mathf.Min(meshRenderer.bounds.extents.y, meshRenderer.bounds.extents.z));

                            // An object rising into the band gives up its bottom particle.
                            if (bottomParticle != null)
                            {
                                bottomParticle.gameObject.SetActive(false);
                                hotFluidParticle.BottomParticlePool[bottomParticle] = null;
                            }

                            return;
                        }
                    }
                    // Only a fully submerged object, with its top below the level, gets a bottom
                    // particle at its center. A top exactly at the level falls to the else branch.
                    if (gTop < hotFluidParticle.Water.LevelHeight)
                    {
                        if (bottomParticle == null)
                        {
                            bottomParticle = hotFluidParticle.BottomParticlePool.Where(p => p.Value == null)
                                .Select(p => p.Key).FirstOrDefault();
                        }
                        if (bottomParticle == null)
                        {
                            return;
                        }
                        if (!bottomParticle.gameObject.activeSelf)
                        {
                            bottomParticle.gameObject.SetActive(true);
                        }
                            
                        hotFluidParticle.BottomParticlePool[bottomParticle] = g;
                        bottomParticle.transform.position = meshRenderer.bounds.center;

                        if (surfaceParticle != null)
                        {
                            surfaceParticle.gameObject.SetActive(false);
                            hotFluidParticle.SurfaceParticlePool[surfaceParticle] = null;
                        }
                    }
                    else
                    {
                        // Objects above the band, or at the exact level, release both particles
                        // and free their slots.
                        if (surfaceParticle != null)
                        {
                            surfaceParticle.gameObject.SetActive(false);
                            hotFluidParticle.SurfaceParticlePool[surfaceParticle] = null;
                        }
                        if (bottomParticle != null)
                        {
                            bottomParticle.gameObject.SetActive(false);
                            hotFluidParticle.BottomParticlePool[bottomParticle] = null;
                        }
                    }

                    #endregion
                }).AddTo(Disposer).AddTo(view.Disposer);
                
            }).AddTo(Disposer).AddTo(view.Disposer);
            
            // Removal frees both slots so other absorbed objects can reuse them.
            hotFluidParticle.Absorb.Items.ObserveRemove().Select(e => e.Value).Subscribe(g =>
            {
                var surfaceParticle = hotFluidParticle.SurfaceParticlePool.Where(p => p.Value == g)
                    .Select(p => p.Key).FirstOrDefault();
                var bottomParticle = hotFluidParticle.BottomParticlePool.Where(p => p.Value == g)
                    .Select(p => p.Key).FirstOrDefault();
                if (surfaceParticle != null)
                {
                    hotFluidParticle.SurfaceParticlePool[surfaceParticle] = null;
                    surfaceParticle.gameObject.SetActive(false);
                }
                if (bottomParticle != null)
                {
                    hotFluidParticle.BottomParticlePool[bottomParticle] = null;
                    bottomParticle.gameObject.SetActive(false);
                }
            }).AddTo(Disposer).AddTo(view.Disposer);

            #region Initialize Particle Pool When camera targeting is Stove

            // Runs on each distinct camera state. Hidden particles keep their bindings, so
            // tracking reactivates them on the next move while hot.
            camera.State.DistinctUntilChanged().Subscribe(_ =>
            {
                if (camera.CameraTarget.Value.Type == CameraTargetTag.Stove)
                {
                    if (hotFluidParticle.SurfaceParticlePrefab != null)
                    {
                        for (int i = 0; i < hotFluidParticle.SurfaceParticleNum; i++)
                        {
                            // Only missing entries are created, so repeated stove visits never
                            // duplicate pool entries.
                            if (hotFluidParticle.SurfaceParticlePool.Count < i + 1)
                            {
                                // Pool particles are parented under the view's first transform and
                                // start inactive and unbound.
                                var sparticle = Object.Instantiate(hotFluidParticle.SurfaceParticlePrefab, view.Transforms[0]).GetComponent<ParticleSystem>();
                                hotFluidParticle.SurfaceParticlePool.Add(sparticle, null);
                                sparticle.gameObject.SetActive(false);
                            }
                        }
                    }
                    if (hotFluidParticle.BottomParticlePrefab != null)
                    {
                        for (int i = 0; i < hotFluidParticle.BottomParticleNum; i++)
                        {
                            if (hotFluidParticle.BottomParticlePool.Count < i + 1)
                            {
                                var bparticle = Object.Instantiate(hotFluidParticle.BottomParticlePrefab, view.Transforms[0]).GetComponent<ParticleSystem>();
                                hotFluidParticle.BottomParticlePool.Add(bparticle, null);
                                bparticle.gameObject.SetActive(false);
                            }
                        }
                    }
                }
                else
                {
                    if (hotFluidParticle.SurfaceParticlePool.Count > 0)
                    {
                        for (int i = hotFluidParticle.SurfaceParticlePool.Keys.Count - 1; i >= 0; i--)
                        {
                            var particle = hotFluidParticle.SurfaceParticlePool.Keys.ElementAt(i);
                            // Skips keys whose objects have been destroyed.
                            if (particle == null)
                            {
                                continue;
                            }
                            particle.gameObject.SetActive(false);
                        }
                    }
                    if (hotFluidParticle.BottomParticlePool.Count > 0)
                    {
                        for (int i = hotFluidParticle.BottomParticlePool.Keys.Count - 1; i >= 0; i--)
                        {
                            var particle = hotFluidParticle.BottomParticlePool.Keys.ElementAt(i);
                            if (particle == null)
                            {
                                continue;
                            }
                            particle.gameObject.SetActive(false);
                        }
                    }
                }
            }).AddTo(Disposer).AddTo(view.Disposer).AddTo(camera.Disposer);

            #endregion
            
            // The value is ignored; the Select needs a result.
            return true;
        })).Subscribe().AddTo(Disposer);
    }
}
