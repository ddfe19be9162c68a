/*
 * Swaps pot objects for steam pan objects by heat type and drives a steam particle system from
 * heat intensity. For each entity with steam pan and heater components, enabling the pan stops its
 * particles. Heat type chooses which object set is active. Heat intensity starts, stops and
 * reshapes the emission.
 */
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class SteamPanSystem : SystemBehaviour
{
	private AlphaECS.IGroup SteamPanEntities;

	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		SteamPanEntities = CreateGroup(typeof(SteamPanComponent), typeof(HeaterComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		SteamPanEntities.OnAdd().Subscribe(entity =>
		{
			var steamPan = entity.GetComponent<SteamPanComponent>();
			var heater = entity.GetComponent<HeaterComponent>();
			
			steamPan.OnEnableAsObservable().Where(_ => steamPan.steamParticle != null).Subscribe(_ =>
			{
				steamPan.steamParticle.Stop();
			}).AddTo(Disposer).AddTo(steamPan.Disposer);
			
			// Heat type is watched from one Update frame after the entity is added, while
			// intensity is watched at once.
			Observable.TimerFrame( 1, FrameCountType.Update).Subscribe(unused =>
			{
				heater.HeatType.DistinctUntilChanged().Subscribe(heatType =>
				{
					var steamTime = heatType == HeatType.Steam;

					foreach (var potObject in steamPan.potComponents)
					{
						var stageToggle = potObject.GetComponent<StageToggle>();
						if (stageToggle != null)
						{
							stageToggle.IsOn = !steamTime;
						}
						// Pot objects are inactive and their toggles off exactly when the heat
						// type is Steam, and steam pan objects are the reverse.
						potObject.SetActive(!steamTime);
					}

					foreach (var panObject in steamPan.steamPanComponents)
					{
						var stageToggle = panObject.GetComponent<StageToggle>();
						if (stageToggle != null)
						{
							stageToggle.IsOn = steamTime;
						}
						panObject.SetActive(steamTime);
					}
					
					if (steamPan.steamParticle != null)
					{
						// The stop runs one Update frame later, after the objects toggled above
						// have been activated or deactivated.
						Observable.TimerFrame(1, FrameCountType.Update).Subscribe(_ =>
						{
							steamPan.steamParticle.Stop();
						}).AddTo(Disposer).AddTo(heater.Disposer).AddTo(steamPan.Disposer);
					}
				}).AddTo(Disposer).AddTo(heater.Disposer);
			}).AddTo(Disposer).AddTo(heater.Disposer);
				
			heater.HeatIntensity.DistinctUntilChanged().Subscribe(x =>
				{					
					if (steamPan.steamParticle != null)
					{
						if (x > 0)
						{
							steamPan.steamParticle.Play();
						}
						else
						{
							steamPan.steamParticle.Stop();
						}

						// These module structs write through to the particle system, so setting
						// properties on the local copies changes the live emission.
						var main = steamPan.steamParticle.main;
						var rate = steamPan.steamParticle.emission;
						
						// At x = 0.02: lifetime 0.75 to 1.5, speed 0.08 to 0.16, size 0.04 to
						// 0.08, and rate 90 per second; at x = 0 the speed is 0 and the rate is
						// 70.
						main.startLifetime = new ParticleSystem.MinMaxCurve(1.25f - (25 * x), 2.5f - (50 * x));
						main.startSpeed = new ParticleSystem.MinMaxCurve(4 * x, 8 * x);
						main.startSize = new ParticleSystem.MinMaxCurve(0.02f + x, 0.04f + (2.0f * x));
						rate.rateOverTime = new ParticleSystem.MinMaxCurve(70f + (1000f* x));
					}
				}).AddTo(Disposer).AddTo(heater.Disposer);
		}).AddTo(Disposer);
	}
}
