/*
 * Turns a stirring stick toward the pointer's raycast hit on kitchenware and pushes the
 * ingredients its trigger touches, for stirrers that carry a WaterComponent. Setup waits for the
 * first camera emission. UpdateStirring then runs on pointer down, on each drag and on pointer up,
 * updating the direction, rotation, previous pose and momentum fields. On release a DOTween tween
 * eases RotationDelta to zero, turning the stick on each update, and disables the collider when
 * the tween is killed. These fields belong to the system, so every stirrer entity reads and writes
 * the same state.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class FluidStirringSystem : SystemBehaviour
{
	#region dependencies

	[Inject]
	StreamSystem StreamSystem;

	#endregion

	#region variables

	Camera MainCamera;

	IGroup FluidStirrers;
	IGroup Food;

	const string Pointer = "Pointer";

	Ray Ray;
	RaycastHit HitInfo;
	const float RayDistance = 1.0f;

	Vector3 PreviousForward;
	Vector3 PreviousColliderPosition;

	int StirDirection;

	/// <summary>
	/// The curve is sampled at mass times MassFactor to scale the push force; with the default
	/// factor of 10, a body of mass 0.2 samples the curve at 2.
	/// </summary>
	[SerializeField] AnimationCurve MassRange;
	[SerializeField] float MassFactor = 10f;

	float RotationDelta;

	/// <summary>
	/// Each UpdateStirring call adds MomentumFactor times StirDirection. For example, 30 updates in
	/// one direction at 0.01 give 0.3, which becomes a 0.3-second coast after release.
	/// </summary>
	float Momentum;
	[SerializeField] float MomentumFactor = 0.01f;
	/// <summary>
	/// The tween is kept so that a new pointer down can stop a coast that is still running.
	/// </summary>
	Tween MomentumTween;

	#endregion

	public FluidStirringSystem () {}

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		FluidStirrers = CreateGroup(
			typeof(InteractableComponent),
			typeof(StirrerComponent),
			typeof(StageToggle),
			typeof(WaterComponent)
		);

		Food = CreateGroup(
			typeof(Rigidbody),
			typeof(GravityScaleComponent)
		);
	}

	public override void OnEnable ()
	{
		base.OnEnable();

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
		FluidStirrers
			.OnAdd()
			.Subscribe(
				entity =>
				{
					// Init
					StageToggle toggle = entity.GetComponent<StageToggle>();
					StirrerComponent stirComponent = entity.GetComponent<StirrerComponent>();
					InteractableComponent interactableComponent = entity.GetComponent<InteractableComponent>();
					WaterComponent waterComponent = entity.GetComponent<WaterComponent>();
					Transform view = interactableComponent.TouchAreas.Where(t => t != null).FirstOrDefault();

					stirComponent.Collider.enabled = false;

					// Pointer down stirring stick
					view.OnPointerDownAsObservable()
						.Where(_ => toggle.IsOn)
						.Subscribe(
							e =>
							{
								// Killing the tween fires its OnKill and disables the collider, so
								// the collider is re-enabled below only after this step.
								if(MomentumTween != null)
								{
									MomentumTween.Kill();
								}

								// Init variables
								StirDirection = 0;
								RotationDelta = 0;
								// The previous pose is reset here so the first motion is measured
								// from the press, not from an older drag.
								PreviousColliderPosition = stirComponent.Collider.transform.position;
								PreviousForward = stirComponent.transform.forward;
								Momentum = 0;

								// Select
								interactableComponent.IsSelected.Value = true;
								stirComponent.Collider.enabled = true;

								UpdateStirring(stirComponent, e);
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);

					// Stir
					stirComponent.Collider.OnTriggerEnterAsObservable()
						.Subscribe(
							collider =>
							{
								if(!stirComponent.LayerMask.Contains(collider.gameObject.layer))
								{
									return;
								}

								// The body must be non-kinematic for the force below to take
								// effect.
								collider.attachedRigidbody.isKinematic = false;

								// A StirDirection of 0 gives no push, and -1 reverses the push.
								// For example, Force 2, direction -1 and a curve value of 0.5 give
								// -1 times (right - forward).
								Vector3 forceDirection = stirComponent.Force * StirDirection *
									(stirComponent.transform.right - stirComponent.transform.forward) *
									MassRange.Evaluate(collider.attachedRigidbody.mass * MassFactor);

								// The force is applied at the centre of mass, so it adds no
								// torque.
								collider.attachedRigidbody.AddForceAtPosition(forceDirection, collider.attachedRigidbody.worldCenterOfMass);
								EventSystem.Publish(new DraggedIngredientEvent());
							}
						)
						.AddTo(Disposer)
						.AddTo(stirComponent.Disposer);

					// Drag stirring stick
					view.OnDragAsObservable()
						.Where(_ => interactableComponent.IsSelected.Value)
						.Subscribe(
							e =>
							{
								UpdateStirring(stirComponent, e);
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);

					// Drag stirring stick
					view.OnDragAsObservable()
						.Where(_ => interactableComponent.IsSelected.Value)
						.ThrottleFirst(StaticVariables.TS_0_5)
						.Subscribe(
							e =>
							{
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
								// Dragging done
								interactableComponent.IsSelected.Value = false;
								// One final update captures the pointer-up position before the
								// coast values are derived.
								UpdateStirring(stirComponent, e);

								// Keep motion and momentum of the last spoon angle and motion before releasing
								float rotationSign = Mathf.Sign(Momentum);
								// Mathf.Sign returns 1 for zero, so zero momentum gives a positive
								// sign and a zero-length tween. For example, Momentum -0.05,
								// StirDirection 1 and RotationDelta 4 become -1, -4 and a
								// 0.05-second coast.
								StirDirection = (int)(Mathf.Abs(StirDirection) * rotationSign);
								RotationDelta = Mathf.Abs(RotationDelta) * rotationSign;
								float target = Mathf.Abs(Momentum);

								MomentumTween =
									DOTween.To(
										() => RotationDelta,
										x => RotationDelta = x,
										0.00f,
										target)
									.OnUpdate(
										delegate ()
										{
											// The stick turns about y by the current, shrinking
											// RotationDelta degrees on each tween update.
											stirComponent.transform.Rotate(new Vector3(0, RotationDelta, 0));
										})
									.OnKill(
										delegate ()
										{
											// OnKill runs when the coast finishes or is killed by
											// a new press, and it ends the pushing.
											stirComponent.Collider.enabled = false;
										});
							}
						)
						.AddTo(Disposer)
						.AddTo(interactableComponent.Disposer);
				}
			)
			.AddTo(Disposer);
	}
	/// <summary>
	/// Turns the stick toward the pointer and derives StirDirection, RotationDelta and Momentum
	/// from how far the collider moved since the last call.
	/// </summary>
	void UpdateStirring (StirrerComponent stirComponent, UnityEngine.EventSystems.PointerEventData e)
	{
		Ray = MainCamera.ScreenPointToRay(e.position);

		if(!Physics.Raycast(Ray, out HitInfo, RayDistance, LayerMaskUtilities.KitchenwareMask))
		{
			return;
		}

		// The target keeps the stick's own height, so the stick only turns about the vertical
		// axis.
		stirComponent.transform.LookAt(new Vector3(HitInfo.point.x, stirComponent.transform.position.y, HitInfo.point.z));

		// The new motion direction is negative (or clockwise) when the dot product is negative, and positive (or counter clockwise) otherwise
		var motionVector = (stirComponent.Collider.transform.position - PreviousColliderPosition);
		// Motion along the collider's right gives a dot product of 1, and StirDirection becomes 1.
		// No motion normalizes to a zero vector, which gives 0.
		var motionDirection = Vector3.Dot(stirComponent.Collider.transform.right, motionVector.normalized);
		if(motionDirection < 0)
		{
			StirDirection = -1;
		}
		else if(motionDirection > 0)
		{
			StirDirection = 1;
		}
		else
		{
			StirDirection = 0;
		}

		// Compute rotation delta
		RotationDelta = Vector3.Angle(stirComponent.Collider.transform.forward, PreviousForward);

		// Keep track of the previous position and forward vectors
		PreviousColliderPosition = stirComponent.Collider.transform.position;
		// RotationDelta above is an unsigned angle from Vector3.Angle, so its sign is applied only
		// on release, from Momentum.
		PreviousForward = stirComponent.transform.forward;

		// Add to momentum based on the motion of the stirring stick
		Momentum += MomentumFactor * StirDirection;
	}
}
