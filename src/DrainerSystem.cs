/*
 * Tilts a drainer when the player holds and drags it, then raises its bottom collider to push
 * items out. For each added drainer, closures share a progress value and two tweens (rotation
 * reset and collider lift). Pointer down and up, allowed only for a "From" drainer while the
 * camera targets the sink, toggle IsDraining. Each change of that flag resets progress, the tweens
 * and the bottom collider. While the flag is set, drags advance the tilt, and reaching full
 * progress starts the lift. Clearing the flag rotates the drainer back and re-enables the top
 * collider when that rotation ends.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using System;
using DG.Tweening;
using Zenject;

public class DrainerSystem : SystemBehaviour
{
	[Inject]
	public CameraEntities CameraEntities { get; set; }

	private IGroup DrainerEntities { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		DrainerEntities = CreateGroup(typeof(DrainerComponent), typeof(MovableComponent), typeof(StageToggle));
	}

	public override void OnEnable()
	{
        base.OnEnable();

		DrainerEntities.OnAdd().Subscribe(entity =>
		{
			var drainer = entity.GetComponent<DrainerComponent>();
			var drainerToggle = entity.GetComponent<StageToggle>();
			var absorb = drainer.GetComponentInChildren<AbsorbComponent>();

			var resetTweener = default(Tweener);
			var bottomTweener = default(Tweener);

			var drainerProgress = 0f;

			// The tilt runs between these two rotations about the local X axis, from MinAngle to
			// MaxAngle degrees.
			var startingRotation = Quaternion.AngleAxis(drainer.MinAngle, Vector3.right);
			var targetRotation = Quaternion.AngleAxis(drainer.MaxAngle, Vector3.right);

			var startingPosition = drainer.BottomCollider.transform.localPosition;
			// Only the top collider's height is kept; x and z are zero because the lift tween
			// moves Y alone.
			var targetPosition = new Vector3(0, drainer.TopCollider.transform.localPosition.y, 0);

			drainer.IsDraining.DistinctUntilChanged().Subscribe(isDraining =>
			{
				if (resetTweener != null)
				{
					resetTweener.Kill();
					resetTweener = null;
				}

				if (bottomTweener != null)
				{
					bottomTweener.Kill();
					bottomTweener = null;
				}

				// Every change of the flag, on or off, starts the tilt from zero with the bottom
				// collider back in place.
				drainerProgress = 0f;
				drainer.BottomCollider.localPosition = startingPosition;

				if (isDraining)
				{
					// Disabling the top collider lets items leave while the drainer is tipped; it
					// comes back only when the reset rotation completes.
					drainer.TopCollider.gameObject.SetActive(false);

					// Make sure items nestled on the hold collider actually move
					absorb.Items.ForEachRun(go =>
					{
						var itemRigidbody = go.GetComponent<Rigidbody>();
						if (itemRigidbody != null)
						{
							itemRigidbody.useGravity = false;
							itemRigidbody.useGravity = true;
						}
					});

					// Start draining particles
					if (drainer.Particles != null)
					{
						drainer.Particles.Play();
					}
				}
				else
				{
					// Both tweens were just killed and set to null, so this branch always starts a
					// fresh reset rotation.
					if (resetTweener == null)
					{
						var resetDuration = .75f;	// Time to reset (in seconds)

						resetTweener = drainer.RotationTarget.DOLocalRotateQuaternion(startingRotation, resetDuration).SetEase(Ease.InQuad);
						resetTweener.OnComplete(() =>
						{
							drainer.TopCollider.gameObject.SetActive(true);
						});
					}

					// Stop draining particles
					if (drainer.Particles != null)
					{
						drainer.Particles.Stop();
					}
				}
			}).AddTo(Disposer);

			// Camera targetting
			this.CameraEntities.OnAdd().Subscribe(nestedCameraEntity =>
			{
				var nestedCamera = nestedCameraEntity.GetComponent<CameraComponent>();

				drainer.OnPointerDownAsObservable()
					.Where(_ => drainer.Type == DrainerType.From && nestedCamera.CameraTarget.Value.Type == CameraTargetTag.Sink)
					.Subscribe(e =>
					{
						drainer.IsDraining.Value = true;
					}).AddTo(Disposer).AddTo(drainer.Disposer).AddTo(nestedCamera.Disposer);

				drainer.OnPointerUpAsObservable()
					.Where(_ => drainer.Type == DrainerType.From && nestedCamera.CameraTarget.Value.Type == CameraTargetTag.Sink)
					.Subscribe(e =>
					{
						drainer.IsDraining.Value = false;
					}).AddTo(Disposer).AddTo(drainer.Disposer).AddTo(nestedCamera.Disposer);

				drainer.OnDragAsObservable()
					.Where(_ => drainer.IsDraining.Value)
					.Subscribe(e =>
					{
						// Dragging right or down both advance the tilt; with RotationSpeed .01, a
						// drag of dx 20 and dy -10 adds 0.3. Quaternion.Slerp clamps its t, so the
						// rotation stops at MaxAngle even when progress passes 1.
						drainerProgress += e.delta.x * drainer.RotationSpeed;
						drainerProgress -= e.delta.y * drainer.RotationSpeed;

						drainer.RotationTarget.localRotation = Quaternion.Slerp(startingRotation, targetRotation, drainerProgress);

						if (drainerProgress >= 1)
						{
							// Make sure items nestled on the hold collider actually move
							absorb.Items.ForEachRun(go =>
							{
								var itemRigidbody = go.GetComponent<Rigidbody>();
								if (itemRigidbody != null)
								{
									itemRigidbody.useGravity = false;
									itemRigidbody.useGravity = true;
								}
							});

							// The null check starts the one-second lift only once per full tilt,
							// however many drag events follow.
							if (bottomTweener == null)
							{
								bottomTweener = drainer.BottomCollider.DOLocalMoveY(targetPosition.y, 1);
							}
						}
						else
						{
							// Dropping below full tilt cancels the lift and snaps the bottom
							// collider back down.
							if (bottomTweener != null)
							{
								bottomTweener.Kill();
								bottomTweener = null;
							}

							drainer.BottomCollider.localPosition = startingPosition;
						}
					}).AddTo(Disposer).AddTo(drainer.Disposer).AddTo(nestedCamera.Disposer);
			}).AddTo(Disposer).AddTo(drainer.Disposer);
		}).AddTo(Disposer);
    }
}
