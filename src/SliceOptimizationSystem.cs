/*
 * Fits or rebuilds box colliders on ingredient views to suit the camera mode. Nothing is wired
 * until the first camera entity arrives and its CameraComponent is stored. Then DependenciesLoaded
 * subscribes to the events. Ingredients taken from the fridge become CurrentEntity once the camera
 * is on Overview, either at once or at the next switch. These entities, plus dragged and
 * cached-instantiated ones, go through one handler. Under the Slice camera, that handler destroys
 * the view's children and sizes a box to the mesh bounds. Otherwise it replaces any existing box
 * through CreateBoxCollider.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class SliceOptimizationSystem : SystemBehaviour
{
	public GameObject SimpleIngredientPrefab;

	/// <summary>
	/// Set once from the first camera entity; DependenciesLoaded reads it, so it must be called
	/// only after this is assigned.
	/// </summary>
	private CameraComponent CameraComponent;

	[Inject]
	public CameraEntities CameraEntities { get; set; }

	/// <summary>
	/// Read through DistinctUntilChanged below, so assigning the same entity again does not rerun
	/// the collider handler.
	/// </summary>
	private EntityReactiveProperty CurrentEntity = new EntityReactiveProperty();

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

	}

	public override void OnEnable()
	{
		base.OnEnable();

		CameraEntities.OnAdd()
		.First()
		.Subscribe(entity =>
		{
			CameraComponent = entity.GetComponent<CameraComponent>();

			DependenciesLoaded();
		})
		.AddTo(Disposer);
	}

	void DependenciesLoaded()
	{
		EventSystem.OnEvent<AddIngredientFromFridgeToInventory>().Select
		(e => e.Targets.FirstOrDefault()).Subscribe(entity =>
		{
			if (CameraComponent.CameraTarget.Value.Type == CameraTargetTag.Overview)
			{
				CurrentEntity.Value = entity;
			}
			else
			{
				// FirstOrDefault ends this wait after the first Overview target, so each fridge
				// event queues at most one assignment.
				CameraComponent.CameraTarget
				.DistinctUntilChanged()
				.Where(ct => ct.Type == CameraTargetTag.Overview)
				.FirstOrDefault()
				.Subscribe(_ =>
				{
					var view = entity.GetComponent<ViewComponent>();
					// Assigns only if the view still exists and has a first transform by the time
					// Overview is reached.
					if (view != null && view.Transforms[0] != null)
					{
						CurrentEntity.Value = entity;
					}
				})
				.AddTo(Disposer)
				.AddTo(CameraComponent.Disposer);
			}
		})
		.AddTo(Disposer)
		.AddTo(CameraComponent.Disposer);

		EventSystem.OnEvent<DragOutsideStartNonInstantiate>().Select
		(e => e.Entity)
		.Merge(CurrentEntity.DistinctUntilChanged().Where(entity => entity != null))
		.Merge(EventSystem.OnEvent<DragOutsideStart>().Select
		(e => e.Entity))
		.Merge(EventSystem.OnEvent<CachedIngredientInstantiateEvent>().Select
		(e => e.Entity))
		.Subscribe(entity =>
		{
			var trans = entity.GetComponent<ViewComponent>().Transforms[0];
			var filter = entity.GetComponent<MeshFilter>();

			if (CameraComponent.CameraTarget.Value.Type == CameraTargetTag.Slice)
			{
				// Under Slice, every child object of the view is collected and destroyed by
				// coroutine.
				var list = new List<GameObject>();
				for (var i = 0; i < trans.childCount; i++)
				{
					list.Add(trans.GetChild(i).gameObject);
				}

				StartCoroutine(DestroyUtilities.Destroy(list));

				var box = trans.GetComponent<BoxCollider>();

				if (box == null)
				{
					// A new collider is registered on the entity and appended to the
					// EntityBehaviour's Components array after null entries are dropped.
					var view = trans.gameObject.GetComponent<EntityBehaviour>();
					box = trans.gameObject.AddComponent<BoxCollider>();
					entity.RemoveComponent<BoxCollider>();
					entity.AddComponent(box);
					view.Components = view.Components.Where(c => c != null).ToArray();
					System.Array.Resize(ref view.Components, view.Components.Length + 1);
					view.Components[view.Components.Length - 1] = box;
				}

				// Mesh bounds are in local space, which matches BoxCollider center and size on the
				// same transform.
				box.center = filter.mesh.bounds.center;
				box.size = filter.mesh.bounds.size;
			}
			else
			{
				var box = trans.GetComponent<BoxCollider>();
				if (box != null)
				{
					// DestroyImmediate removes the old box before CreateBoxCollider runs in the
					// same frame. Objects without a box are left without one.
					Object.DestroyImmediate(box);
					// Lettuce gets 0.9 as the last argument, other foods 0.7.
					if (entity.HasComponent<FoodTypeComponent>() && entity.GetComponent<FoodTypeComponent>().Type == FoodType.Lettuce)
					{
						trans.gameObject.CreateBoxCollider(filter.mesh, 0.2f, 0.9f);
					}
					else
					{
						trans.gameObject.CreateBoxCollider(filter.mesh, 0.2f, 0.7f);
					}
				}
			}
		})
		.AddTo(Disposer)
		.AddTo(CameraComponent.Disposer);
	}
}
