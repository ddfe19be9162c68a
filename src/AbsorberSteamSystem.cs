/*
 * Drives steam particle effects for entities that carry absorb, steam particle and stage toggle
 * components. For each such entity, items entering or leaving its absorber list attach or detach
 * pooled per-item particle systems. Once the heatable items outnumber IndividualLimit, a single
 * overall particle replaces the per-item ones. A per-entity CurrentQuantity sets the emission
 * rate: it resets to StartingQuantity when an item heats, shrinks when items leave, and fades on a
 * timer while the overall particle is visible. The IndividualParticles pool is shared across all
 * absorbers, and a null Parent marks an entry as free.
 */
using System.Collections.Generic;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UniRx.Triggers;
using System.Linq;
using System;
using Zenject;

public class AbsorberSteamSystem : SystemBehaviour
{
	/// <summary>
	/// Instantiated for each per-item steam effect; if it is unset, OnEnable wires up nothing.
	/// </summary>
	public GameObject IndividualParticlePrefab;
	/// <summary>
	/// Maximum number of per-item particles before the overall particle takes over, and the divisor
	/// that splits the emission rate among them; quality settings overwrite it at runtime.
	/// </summary>
	public int IndividualLimit = 5;
	/// <summary>
	/// Pool shared by every absorber; an entry whose Parent is null is free for reuse.
	/// </summary>
	public List<IndividualSteam> IndividualParticles;
	[Inject]
	public QualitySettingsSystem QualitySettingsSystem { get; set; }
	private AlphaECS.IGroup absorbers;
	public override void Initialize (AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);
		absorbers = CreateGroup (typeof(AbsorbComponent), typeof(SteamParticlesComponent), typeof(StageToggle));
	}

	public override void OnEnable ()
	{
		base.OnEnable ();

		if (IndividualParticlePrefab == null) {
			return;
		}
			
		var color = IndividualParticlePrefab.GetComponent<ParticleSystem> ().main.startColor.color;

		var startIndividualLimit = IndividualLimit;
		// StartWith pushes the current value so the limit is set at once; High or better restores
		// the configured limit, and anything lower caps it at 1.
		QualitySettingsSystem.Performance.DistinctUntilChanged().StartWith(QualitySettingsSystem.Performance.Value).Subscribe(performance => {
			IndividualLimit = (int)performance >= (int)DevicePerformance.High ? startIndividualLimit : 1;
		}).AddTo(Disposer);

		absorbers.OnAdd().Subscribe(entity => {
			var absorber = entity.GetComponent<AbsorbComponent>();
			var steamParticles = entity.GetComponent<SteamParticlesComponent>();
			var toggle = entity.GetComponent<StageToggle>();

			// True while the single overall particle is shown instead of per-item particles;
			// DistinctUntilChanged makes the swap run only on a real change.
			var overall = new BoolReactiveProperty();
			overall.DistinctUntilChanged().Subscribe(b => {
				if (b) {
					var emission = steamParticles.OverallParticle.emission;
					emission.rateOverTime = steamParticles.CurrentQuantity.Value;
					TryPlayParticles(steamParticles.OverallParticle);
					IndividualParticles.Where(p => p.Parent != null && absorber.Items.Contains(p.Parent.gameObject)).Select(p => p.Particle).ForEachRun(p => {
						TryStopParticles(p);
					});

				} else {
					TryStopParticles(steamParticles.OverallParticle);
					IndividualParticles.Where(p => p.Parent != null && absorber.Items.Contains(p.Parent.gameObject)).Select(p => p.Particle).ForEachRun(p => {
						TryPlayParticles(p);
						var emission = p.emission;
						// Splits the quantity across per-item particles, e.g. quantity 10 with
						// limit 5 gives each particle a rate of 2.
						emission.rateOverTime = steamParticles.CurrentQuantity.Value / IndividualLimit;
					});
				}
			}).AddTo(Disposer).AddTo(absorber.Disposer).AddTo(toggle.Disposer);
			absorber.Items.ObserveRemove().Subscribe(evt => {
				// Only items with a HeatableComponent count toward the limit.
				var heatables = absorber.Items.Select(g => g.GetComponent<HeatableComponent>()).Where(h => h != null);
				var heatablesCount = heatables.Count();
				if (heatablesCount <= IndividualLimit) {
					overall.Value = false;
					if (heatablesCount == 0) {
						steamParticles.CurrentQuantity.Value = 0;
					} else {
						// Removes one share of the quantity, e.g. quantity 9 with 2 heatables left
						// gives 9 - 9 × 1/3 = 6.
						steamParticles.CurrentQuantity.Value -= steamParticles.CurrentQuantity.Value * (1f / (heatablesCount + 1));
					}
				} else {
					overall.Value = true;
				}

				var item = evt.Value;
				if (item == null) {
					return;
				}
				var individualParticle = IndividualParticles.Where(p => p.Parent == item.transform).FirstOrDefault();
				if (individualParticle != null) {
					individualParticle.Parent = null;
					// Moves the freed particle back under this system so it no longer follows the
					// removed item, then stops it so it can be reused.
					individualParticle.Particle.transform.SetParent(transform);
					TryStopParticles(individualParticle.Particle);
				}

				steamParticles.CurrentIndividualCount = IndividualParticles.Where(p => p.Parent != null && absorber.Items.Contains(p.Parent.gameObject)).Count();
			}).AddTo(Disposer).AddTo(absorber.Disposer).AddTo(toggle.Disposer);

			absorber.Items.ObserveAdd().Subscribe(evt => {
				var heatables = absorber.Items.Select(g => g.GetComponent<HeatableComponent>()).Where(h => h != null);
				var heatablesCount = heatables.Count();
				if (heatablesCount <= IndividualLimit) {
					overall.Value = false;
				} else {
					overall.Value = true;
				}

				var item = evt.Value;
				if (item == null) {
					return;
				}
				var heatable = item.GetComponent<HeatableComponent>();
				if (heatable == null) {
					return;
				}

				if (steamParticles.Type == SteamContainerType.WithHeater) {
					// Each change of heater to a non-null value resets the quantity to full;
					// TakeWhile ends the subscription at the first such change after the item has
					// left.
					heatable.Heater.DistinctUntilChanged().Where(h => h != null).TakeWhile(_ => {
						return absorber.Items.Contains(item);
					}).Subscribe(_ => {
						steamParticles.CurrentQuantity.Value = steamParticles.StartingQuantity;	
					}).AddTo(Disposer).AddTo(absorber.Disposer);

				} else if (steamParticles.Type == SteamContainerType.WithoutHeater) {
					// Without a heater, steam restarts only for items that are already partly
					// cooked.
					if (heatable.CookedPercent.Value > 0) {
						steamParticles.CurrentQuantity.Value = steamParticles.StartingQuantity;
					}
				}

				// A free pool entry is reused first; a new one is created only while fewer
				// per-item particles than the limit are attached.
				var individualParticle = IndividualParticles.Where(p => p.Parent == null).FirstOrDefault();
				if (individualParticle == null && steamParticles.CurrentIndividualCount < IndividualLimit) {
					individualParticle = new IndividualSteam();
					individualParticle.Particle = Instantiate(IndividualParticlePrefab).GetComponent<ParticleSystem>();
					IndividualParticles.Add(individualParticle);
				}
				if (individualParticle != null) {
					individualParticle.Parent = item.transform;
					// Recreates the particle if the pooled one has been destroyed.
					if (individualParticle.Particle == null) {
						individualParticle.Particle = Instantiate(IndividualParticlePrefab).GetComponent<ParticleSystem>();
					}
					individualParticle.Particle.transform.SetParent(item.transform);
					individualParticle.Particle.transform.localPosition = Vector3.zero;
					individualParticle.Particle.transform.localRotation = Quaternion.identity;
					individualParticle.Particle.transform.localScale = Vector3.one;

					var main = individualParticle.Particle.main;
					main.startColor = color;
					var emission = individualParticle.Particle.emission;
					emission.rateOverTime = steamParticles.CurrentQuantity.Value / IndividualLimit;
					TryPlayParticles(individualParticle.Particle);
				}
				steamParticles.CurrentIndividualCount = IndividualParticles.Where(p => p.Parent != null && absorber.Items.Contains(p.Parent.gameObject)).Count();
			}).AddTo(Disposer).AddTo(absorber.Disposer);

			// Shared by the visible and invisible handlers, so becoming visible restarts the fade
			// timer and becoming invisible stops it.
			IDisposable fadeOut = null;
			steamParticles.OverallParticle.OnBecameVisibleAsObservable().Subscribe(_ => {
				if (fadeOut != null) {
					fadeOut.Dispose();
				}
				fadeOut = Observable.Interval(StaticVariables.TS_0_5).Where(_1 => {
					return steamParticles.CurrentQuantity.Value > 0 && toggle.isOn.Value;
				}).Subscribe(_1 => {
					// Decays geometrically, e.g. quantity 10 with FadeOutSpeed 0.1 becomes 9;
					// values under 0.1 snap to 0.
					var newQuantity = steamParticles.CurrentQuantity.Value * (1 - steamParticles.FadeOutSpeed);
					if (newQuantity < 0.1f) {
						newQuantity = 0;
					}
					steamParticles.CurrentQuantity.Value = newQuantity;
				}).AddTo(Disposer).AddTo(absorber.Disposer);
			}).AddTo(Disposer).AddTo(steamParticles.Disposer);
			steamParticles.OverallParticle.OnBecameInvisibleAsObservable().Subscribe(_ => {
				if (fadeOut != null) {
					fadeOut.Dispose();
				}
			}).AddTo(Disposer).AddTo(steamParticles.Disposer);

			steamParticles.CurrentQuantity.DistinctUntilChanged().Subscribe(currentQuantity => {
				var particles = new List<ParticleSystem>();
				// Applies the new quantity only to whichever set is active, and stops those
				// particles when it drops below 0.1.
				if (overall.Value) {
					particles.Add(steamParticles.OverallParticle);
				} else {
					particles.AddRange(IndividualParticles.Where(p => p.Parent != null && absorber.Items.Contains(p.Parent.gameObject)).Select(p => p.Particle));
				}
    			particles.ForEach(p => {
    				if (currentQuantity < 0.1f) {
		    			TryStopParticles(p);
    				} else {
		   				TryPlayParticles(p);
		    			var emission = p.emission;
		    			if (overall.Value) {
		    				emission.rateOverTime = currentQuantity;
		    			} else {
		    				emission.rateOverTime = currentQuantity / IndividualLimit;
		    			}
    				}
    			});
			}).AddTo(Disposer).AddTo(absorber.Disposer);
		}).AddTo(Disposer);
	}

	/// <summary>
	/// Checks the state first so a running system is not restarted and an idle one is not stopped.
	/// </summary>
	private void TryPlayParticles(ParticleSystem particles)
	{
		if (!particles.isPlaying) {
			particles.Play();
		}
	}
	
	private void TryStopParticles(ParticleSystem particles)
	{
		if (particles.isPlaying) {
			particles.Stop();
		}
	}
}
