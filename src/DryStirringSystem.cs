/*
 * Drives dragging of stirrers that lack a WaterComponent. Once the camera stream yields its first
 * entity, it stores that camera and wires pointer subscriptions for each stirrer. A local shared
 * by two handlers records the rigidbody that the drag-tap entity currently targets, so stirrer
 * collisions leave the held object alone. Pointer down selects the stirrer while its stage toggle
 * is on. Dragging moves the stirrer collider to the raycast hit on kitchenware and publishes
 * throttled drag events, and pointer up deselects and disables the collider.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class DryStirringSystem : SystemBehaviour
{
	#region dependencies

	[Inject]
	StreamSystem StreamSystem;

	#endregion

	#region variables

	Camera MainCamera;

	Group Stirrers;
	Group DragTapGroup;

	Ray Ray;
	RaycastHit HitInfo;
	/// <summary>
	/// Raycasts stop 1 unit from the camera, so kitchenware farther away is never hit and the
	/// collider stays where it was.
	/// </summary>
	const float RayDistance = 1.0f;

	#endregion

	public DryStirringSystem () {}

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		Stirrers = CreateGroup(
			typeof(InteractableComponent),
			typeof(StirrerComponent),
			typeof(StageToggle)
		);
		DragTapGroup = CreateGroup(
			typeof(DragTapComponent)
		);
	}

	public override void OnEnable ()
	{
		base.OnEnable();

		// FirstOrDefault takes only the first camera emission, so DependenciesLoaded runs at most
		// once and MainCamera is set before any drag handler reads it.
		StreamSystem.CameraReady
			.FirstOrDefault()
			.Subscribe(
				entity => {
					MainCamera = entity.GetComponent<Camera>();
					DependenciesLoaded();
				}
			)
			.AddTo(Disposer);
	}

	void DependenciesLoaded ()
	{
		// The drag-tap handler writes this captured local and the stirrer collision handler reads
		// it. One variable serves every drag-tap entity, so the latest target change wins.
		Rigidbody dragedRigidbody = null;

		DragTapGroup
			.OnAdd()
			.Subscribe(
				entity =>
				{
					DragTapComponent drag = entity.GetComponent<DragTapComponent>();
					ViewComponent view = entity.GetComponent<ViewComponent>();

					// Drag
					drag.Target.DistinctUntilChanged()
						.Subscribe(
							target =>
							{
								// A null target means nothing is held, so no rigidbody is excluded
								// from stirring collisions.
								if(target == null)
								{
									dragedRigidbody = null;
								}
								else
								{
									dragedRigidbody = target.GetComponent<Rigidbody>();
								}
							}
						)
						.AddTo(Disposer)
						.AddTo(view.Disposer);
				}
			)
			.AddTo(Disposer);

		// Setup waits one frame after the entity joins the group.
		Stirrers
			.OnAdd()
			.DelayFrame(1)
			.Subscribe(
				entity =>
				{
					// Stirrers that also carry a WaterComponent are skipped here; they match the
					// fluid stirring group instead.
					if(entity.HasComponent<WaterComponent>())
					{
						return;
					}

					StageToggle toggle = entity.GetComponent<StageToggle>();
					StirrerComponent stirComponent = entity.GetComponent<StirrerComponent>();
					InteractableComponent interactableComponent = entity.GetComponent<InteractableComponent>();
					// The first non-null touch area receives all the pointer streams below.
					Transform view = interactableComponent.TouchAreas.Where(t => t != null).FirstOrDefault();
					
					// The collider starts disabled and is enabled only while dragging, so an idle
					// stirrer cannot push ingredients.
					stirComponent.Collider.enabled = false;

					// On stir ingredient with a collider
					stirComponent.Collider.OnCollisionEnterAsObservable()
						.Subscribe(
							collision =>
							{
								if(!stirComponent.LayerMask.Contains(collision.gameObject.layer))
								{
									return;
								}

								// The ingredient currently held through drag-tap is left alone.
								if(collision.collider.attachedRigidbody == dragedRigidbody)
								{
									return;
								}

								// Making the body non-kinematic lets physics move it from this
								// collision.
								collision.collider.attachedRigidbody.isKinematic = false;
								EventSystem.Publish(new DraggedIngredientEvent());
							}
						)
						.AddTo(Disposer)
						.AddTo(stirComponent.Disposer);

					// Pointer down on dryer
					view.OnPointerDownAsObservable()
						.Where(_ => toggle.IsOn)
						.Subscribe(
							e =>
							{
								interactableComponent.IsSelected.Value = true;
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);

					// Drag dryer
					view.OnDragAsObservable()
						.Where(_ => interactableComponent.IsSelected.Value)
						.Subscribe(
							e =>
							{
								stirComponent.Collider.enabled = true;
								Ray = MainCamera.ScreenPointToRay(e.position);

								// If the ray misses kitchenware, the collider stays enabled at its
								// previous position.
								if(!Physics.Raycast(Ray, out HitInfo, RayDistance, LayerMaskUtilities.KitchenwareMask))
								{
									return;
								}

								stirComponent.Collider
									.transform
									.position = new Vector3(HitInfo.point.x, HitInfo.point.y, HitInfo.point.z);
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);

					// Drag dryer
					view.OnDragAsObservable()
						.Where(_ => interactableComponent.IsSelected.Value)
						.ThrottleFirst(StaticVariables.TS_0_5)
						.Subscribe(
							e =>
							{
								// ThrottleFirst passes one drag event and then drops the rest for
								// StaticVariables.TS_0_5, which limits how often this event is
								// published.
								EventSystem.Publish(new StirrerDraggedEvent());
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);

					// On pointer up, un-select
					view.OnPointerUpAsObservable()
						.Where(_ => interactableComponent.IsSelected.Value)
						.Subscribe(
							e =>
							{
								// Clearing the selection also stops both drag handlers through
								// their Where filters.
								interactableComponent.IsSelected.Value = false;
								stirComponent.Collider.enabled = false;
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);

				})
			.AddTo(Disposer);
	}
}
