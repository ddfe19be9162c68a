/*
 * Turns stove heat into periodic heating ticks for the items a heater holds. When a heater entity
 * joins, its HeatSource drives HeatIntensity, and a timer at HeatInterval marks every heatable
 * item in its active absorbers as heated by this heater, which the heatable system consumes as one
 * cooking step.
 */
using UnityEngine;
using System;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;

public class HeatingSystem : SystemBehaviour
{
	IGroup HeaterEntities { get; set; }

	RaycastHit[] raycastHits = new RaycastHit[100];

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		HeaterEntities = CreateGroup(new[] { typeof(HeaterComponent), typeof(ViewComponent) });
	}

	public override void OnEnable()
	{
		base.OnEnable();

		HeaterEntities.OnAdd().Subscribe((entity) =>
		{
			var heater = entity.GetComponent<HeaterComponent>();
			var view = entity.GetComponent<ViewComponent>();

			// Absorbers are gathered once, including inactive ones; inactive ones are skipped on
			// each tick instead.
			heater.Absorbs = view.Transforms[0].GetComponentsInChildren<AbsorbComponent>(true);

			var nodeScale = new Vector3(heater.HeatRadius, 0.01f, heater.HeatRadius);
			var wait = TimeSpan.FromSeconds(heater.HeatInterval);

			heater.HeatSource.DistinctUntilChanged()
				.Subscribe((t) =>
			{
				if (t == null)
				{
					heater.HeatIntensity.Value = 0;
				}
				else
				{
					var stove = t.GetComponent<StoveComponent>();
					if (stove == null) return;

					stove.stoveHeat
											.DistinctUntilChanged()
											.TakeWhile(_ => heater.HeatSource.Value == t)
											.Subscribe(heat =>
					{
						heater.HeatIntensity.Value = heat * heater.HeatConductivity;
					}).AddTo(Disposer)
					.AddTo(heater.Disposer);

					Observable.TakeWhile(heater.transform.ObserveEveryValueChanged(a => a.position), _ => heater.HeatSource.Value == t)
					.Subscribe((position) =>
					{
						// Lifting the heater above stoveHeatDistance in the stove's local space
						// zeroes intensity; it stays zero until stoveHeat next changes.
						if (t.InverseTransformPoint(position).y > stove.stoveHeatDistance)
						{
							heater.HeatIntensity.Value = 0;
						}
					}).AddTo(Disposer)
					.AddTo(heater.Disposer);
				}
			})
			.AddTo(Disposer)
			.AddTo(heater.Disposer);

			// Ticks do nothing while intensity is zero.
			Observable.Interval(wait).Where((_) => heater.HeatIntensity.Value > 0).Subscribe((_) =>
			{
				foreach (var absorb in heater.Absorbs)
				{
					if (!absorb.gameObject.activeInHierarchy) continue;
					
					for (int i = 0; i < absorb.Items.Count; i++)
					{
						var ev = absorb.Items[i].GetComponent<EntityBehaviour>();
						if (ev == null) continue;
						var ec = ev.Entity.GetComponent<HeatableComponent>();
						if (ec == null) continue;
						ec.Heater.Value = heater.transform;
						// The heatable system resets Heating to false after its step, so each tick
						// yields one cooking step.
						ec.Heating.Value = true;
					}
				}
			}).AddTo(Disposer)
			.AddTo(heater.Disposer);
		})
		.AddTo(Disposer);
	}
}
