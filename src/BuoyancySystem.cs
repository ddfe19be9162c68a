/*
 * Makes food entities float in pot water. One frame after an entity with view, buoyancy,
 * rigidbody, gravity scale and heatable components joins the group, trigger and disable events on
 * its first view transform set or clear BuoyancyComponent.Water. Water changes drive the gravity
 * scale: 1 out of water and 0.75 on entry. While the entity is in water, cooked percent replaces
 * that scale. While the scale stays below 1, a repeating timer nudges the rigidbody sideways at
 * random.
 */
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine;

public class BuoyancySystem : SystemBehaviour
{
	public float BouyancyForce;
	
	private AlphaECS.Group buoyantObjects;

	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		buoyantObjects = CreateGroup(typeof(ViewComponent), typeof(BuoyancyComponent), typeof(Rigidbody), typeof(GravityScaleComponent), typeof(HeatableComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Each subscription is added to the system's Disposer and to a component Disposer, so it
		// ends when either one is disposed.
		buoyantObjects.OnAdd().DelayFrame(1).Subscribe(entity =>
		{
			var viewComponent = entity.GetComponent<ViewComponent>();
			var buoyancyComponent = entity.GetComponent<BuoyancyComponent>();
			var gravity = entity.GetComponent<GravityScaleComponent>();
			var rigidbody = entity.GetComponent<Rigidbody>();
			var heatable = entity.GetComponent<HeatableComponent>();

			if (viewComponent == null) return;
			
			// Only the first view transform is used, and its collider is searched for among
			// inactive children too; without a collider the entity gets no buoyancy wiring at all.
			var collider = viewComponent.Transforms[0].GetComponentInChildren<Collider>(true);
			var targetTransform = viewComponent.Transforms[0];

			if (collider == null) return;

			//use child colliders to define area
			targetTransform.OnTriggerEnterAsObservable()
				.Where(_ => targetTransform.gameObject.activeInHierarchy)
				.Subscribe(c =>
				{
					var potWaterComponent = c.GetComponent<PotWaterComponent>();
					if (potWaterComponent == null || !potWaterComponent.gameObject.activeInHierarchy) return;

					buoyancyComponent.Water.Value = potWaterComponent.transform;
				}).AddTo(Disposer).AddTo(viewComponent.Disposer);
			targetTransform.OnTriggerExitAsObservable()
				.Subscribe(c =>
				{
					var potWaterComponent = c.GetComponent<PotWaterComponent>();

					if (potWaterComponent == null) return;

					buoyancyComponent.Water.Value = null;
				}).AddTo(Disposer).AddTo(viewComponent.Disposer);

			targetTransform.OnDisableAsObservable().Subscribe(_ =>
			{
				//reset if disabled and active in trigger.
				buoyancyComponent.Water.Value = null;
			}).AddTo(Disposer).AddTo(buoyancyComponent.Disposer);

			heatable.CookedPercent.DistinctUntilChanged().Subscribe(cookedPercent =>
			{
				// Out of water, cooking leaves gravity at the 1 set by the water handler.
				if (buoyancyComponent.Water.Value == null) return;
				// Cooked percent 0 gives 0.015 and 0.5 (well cooked) gives -0.015; 1 extrapolates to
				// -0.045. So food sinks raw and rises when cooked.
				var multiplier = cookedPercent / 0.5f;
				gravity.Scale.Value = DOVirtual.EasedValue(0.015f, -0.015f, multiplier, Ease.Linear);
			}).AddTo(Disposer).AddTo(heatable.Disposer);

			//Monitor Water
			buoyancyComponent.Water.DistinctUntilChanged().Subscribe(water =>
			{
				if (water == null)
				{
					//gravity on
					gravity.Scale.Value = 1.0f;
				}
				else
				{
					var waterComponent = water.GetComponentInChildren<PotWaterComponent>().Water;
					
					if (collider == null)
					{
						collider = viewComponent.Transforms[0].GetComponentInChildren<Collider>(true);
					}

					// A solid collider collides physically with other colliders instead of only
					// reporting trigger contacts.
					if (collider.isTrigger)
					{
						collider.isTrigger = false;
					}
					//gravitiy off
					gravity.Scale.Value = 0.75f;

					// Fires at once on the fixed-update scheduler, then every 2 seconds, and ends
					// once the rigidbody is destroyed or the scale returns to 1 on leaving the
					// water.
					Observable.Timer(System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(2), Scheduler.MainThreadFixedUpdate)
						.TakeWhile(_ => rigidbody != null)
						.TakeWhile(_ => gravity.Scale.Value < 1.0f)
						.Subscribe(_ =>
						{
							//Add Bouyancy
							var xrand = Random.Range(-1.0f, 1.0f);
							var zrand = Random.Range(-1.0f, 1.0f);
							// Scaling the impulse by mass makes the velocity change independent of
							// weight: with BouyancyForce 2 and xrand 0.5 the object gains 1 unit
							// per second along x.
							rigidbody.AddForce(new Vector3(xrand, 0.0f, zrand) * BouyancyForce * rigidbody.mass, ForceMode.Impulse);
						}).AddTo(Disposer);
				}
			}).AddTo(Disposer).AddTo(viewComponent.Disposer);
		}).AddTo(Disposer);
	}
}
