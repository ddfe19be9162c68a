/*
 * Cooks mesh-based items: for each heatable entity that joins, reactive subscriptions turn heating
 * ticks into progress values and vertex-colour changes. A heater transform pushed into the
 * component is resolved to its HeaterComponent and a heat plane. Each false-to-true change of
 * Heating then runs one cooking step and writes Heating back to false. CookedPercent, plus drag,
 * undo and recover events for the same component, drives a _Curing material value when the
 * material has one.
 */
using UnityEngine;
using System;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;

public class HeatableSystem : SystemBehaviour 
{
	CompositeDisposable SteamDisposer = new CompositeDisposable();

	IGroup HeatableEntities { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		HeatableEntities = CreateGroup(new[] {typeof(HeatableComponent), typeof(MeshFilter), typeof(MeshRenderer)});
	}

	public override void OnEnable()
	{
		base.OnEnable();

		HeatableEntities.OnAdd().Subscribe((entity) =>
		{
			var renderer = entity.GetComponent<MeshRenderer>();
			var heatable = entity.GetComponent<HeatableComponent>();
			var meshFilter = entity.GetComponent<MeshFilter>();
			var burnt = new Color(0, 0, 0, 0);
			var heatType = HeatType.None;
			var interval = 0f;

			var curingID = Shader.PropertyToID("_Curing");

			HeaterComponent heater = null;

			// Only a change of heater transform is handled; a transform without a HeaterComponent
			// keeps the previous heater, while null clears it so the Heating filter below blocks
			// cooking.
			heatable.Heater.DistinctUntilChanged()
				.Subscribe((t) =>
				{
					if (t != null)
					{
						heater = t.GetComponent<HeaterComponent>();
						if (heater == null) return;

						heatable.HeatPlane = new Plane(heater.HeatOrigin.up, heater.HeatOrigin.transform.position);

					}
					else heater = null;
				})
				.AddTo(Disposer)
				.AddTo(heatable.Disposer);

			// Writing false at the end of the step is what lets the next true pass
			// DistinctUntilChanged again. Starting from the stored percentages makes each step add
			// to earlier progress.
			heatable.Heating.DistinctUntilChanged().Where((b) => b && heater != null)
				.Subscribe((_) =>
				{
					var grilledAdd = heatable.GrilledPercent.Value;
					var friedAdd = heatable.FriedPercent.Value;
					var boiledAdd = heatable.BoiledPercent.Value;
					var steamedAdd = heatable.SteamedPercent.Value;
					var burntAdd = heatable.BurntPercent.Value;

					heatType = heater.HeatType.Value;
					interval = heater.HeatInterval;
					heatable.HeatPlane = new Plane(heater.HeatOrigin.up, heater.HeatOrigin.transform.position);


					// Surface methods mark vertex colours: red records grilling, green frying and
					// blue burning, each kept within 0..1.
					if (heater.HeatType.Value == HeatType.Fry
						|| heater.HeatType.Value == HeatType.Deepfry
						|| heater.HeatType.Value == HeatType.DeepfryPot
						|| heater.HeatType.Value == HeatType.Grill)
					{
						var color = meshFilter.mesh.colors;
						var vertices = meshFilter.mesh.vertices;
						var friedSpeed = 0f;
						var burnSpeed = 0f;

						if (heater.HeatType.Value == HeatType.Grill)
						{
							friedSpeed = heater.HeatIntensity.Value * heatable.GrillSpeed * interval;
						}
						else
						{
							friedSpeed = heater.HeatIntensity.Value * heatable.FrySpeed * interval;
						}
						// Each step scales by HeatInterval, e.g. intensity 1, FrySpeed 0.5 and
						// interval 0.2 give friedSpeed 0.1.
						burnSpeed = heater.HeatIntensity.Value * heatable.BurnSpeed * interval;

						for (var i = 0; i < color.Length; i++)
						{
							var v = meshFilter.transform.TransformPoint(vertices[i]);
							var pd = Mathf.Abs(heatable.HeatPlane.GetDistanceToPoint(v));
							// Vertices farther than HeatDepth from the plane, on either side, get
							// nothing; closer ones get a share falling linearly to zero at
							// HeatDepth. With friedSpeed 0.1 and a vertex at half depth, g rises
							// 0.05; over 100 vertices friedAdd rises 0.0005.
							if (pd > heater.HeatDepth) continue;

							var c = color[i];
							var old = c;
							if (heater.HeatType.Value == HeatType.Grill)
							{
								if (c.r < 1)
								{
									c.r += friedSpeed * (1 - (pd / heater.HeatDepth));
									c.r = (c.r > 1) ? 1 : c.r;
									grilledAdd += ((c.r - old.r) / color.Length);
								}
							}
							else
							{
								if (c.g < 1)
								{
									c.g += friedSpeed * (1 - (pd / heater.HeatDepth));
									c.g = (c.g > 1) ? 1 : c.g;
									friedAdd += ((c.g - old.g) / color.Length);
								}
							}
							// Burning starts on a vertex only once its grill or fry channel has
							// been clamped to exactly 1.
							if (c.r == 1 || c.g == 1)
							{
								if (c.b < 1)
								{
									c.b += burnSpeed * (1 - (pd / heater.HeatDepth));
									c.b = (c.b > 1) ? 1 : c.b;

									burntAdd += ((c.b - old.b) / color.Length);
								}
							}

							color[i] = c;
						}
						// The array read from mesh.colors is a copy, so it must be assigned back
						// for the mesh to change.
						meshFilter.mesh.colors = color;
					}
					if (heater.HeatType.Value == HeatType.Boil)
					{
						// Boiling adds nothing unless the pot water's temperature is above 0.3,
						// and it changes no vertex colours.
						var pwc = heater.GetComponentInChildren<PotWaterComponent>();
						if (pwc != null 
							&& pwc.Temperature.Temperature.Value > 0.3f)
						{
							boiledAdd += heater.HeatIntensity.Value * (heatable.BoilSpeed * interval);                           
						}
					}
					if (heater.HeatType.Value == HeatType.Steam)
					{
						steamedAdd += heater.HeatIntensity.Value * (heatable.SteamSpeed * interval);
					}

					grilledAdd = Mathf.Clamp01(grilledAdd);
					friedAdd = Mathf.Clamp01(friedAdd);
					boiledAdd = Mathf.Clamp01(boiledAdd);
					steamedAdd = Mathf.Clamp01(steamedAdd);
					burntAdd = Mathf.Clamp01(burntAdd);

					heatable.GrilledPercent.Value = grilledAdd;
					heatable.FriedPercent.Value = friedAdd;
					heatable.BoiledPercent.Value = boiledAdd;
					heatable.SteamedPercent.Value = steamedAdd;
					heatable.BurntPercent.Value = burntAdd;

					// Half the score comes from the strongest method and half from burning, e.g.
					// max 0.8 and burnt 0.2 give 0.5.
					heatable.CookedPercent.Value = 0.5f * Mathf.Max(grilledAdd, friedAdd, boiledAdd, steamedAdd) + 0.5f * burntAdd;

					heatable.Heating.Value = false;
					

				}).AddTo(Disposer)
				.AddTo(heatable.Disposer);

			if (renderer.sharedMaterial.HasProperty(curingID))
			{
				// The drag, undo and recover events re-emit the current value for this same
				// component, so the shader value is reapplied even when CookedPercent did not
				// change.
				heatable.CookedPercent
					.DistinctUntilChanged()
					.Merge(
						EventSystem.OnEvent<DragOutsideStart>().Where(x => x.Entity.HasComponent<HeatableComponent>() && x.Entity.GetComponent<HeatableComponent>()==heatable).Select(x => x.Entity.GetComponent<HeatableComponent>().CookedPercent.Value),
						EventSystem.OnEvent<DragOutsideStartNonInstantiate>().Where(x => x.Entity.HasComponent<HeatableComponent>() && x.Entity.GetComponent<HeatableComponent>()==heatable).Select(x => x.Entity.GetComponent<HeatableComponent>().CookedPercent.Value),
						EventSystem.OnEvent<UndoPizzaIngredient>().Where(x => x.Entity.HasComponent<HeatableComponent>() && x.Entity.GetComponent<HeatableComponent>()==heatable).Select(x => x.Entity.GetComponent<HeatableComponent>().CookedPercent.Value),
						EventSystem.OnEvent<UndoIngredientEvent>().Where(x => x.Entity.HasComponent<HeatableComponent>() && x.Entity.GetComponent<HeatableComponent>()==heatable).Select(x => x.Entity.GetComponent<HeatableComponent>().CookedPercent.Value),
						EventSystem.OnEvent<RecoverIngredientEvent>().Where(x => x.Entity.HasComponent<HeatableComponent>() && x.Entity.GetComponent<HeatableComponent>()==heatable).Select(x => x.Entity.GetComponent<HeatableComponent>().CookedPercent.Value)
					)
					.Subscribe((p) =>
					{
						// renderer.material gives this renderer its own material instance, so
						// curing one item does not tint others sharing the asset.
						var mat = renderer.material;
						if (mat.HasProperty(curingID))
						{
							// Curing follows the cooked value and reaches 1 at half cooked.
							mat.SetFloat(curingID, Mathf.Clamp01(p*2));
						}
					})
					.AddTo(Disposer)
					.AddTo(heatable.Disposer);
			}
		})
		.AddTo(Disposer);
	}
}
