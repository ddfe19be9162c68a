/*
 * Moves a food menu to the camera target nearest an ordering customer, points the camera there,
 * and returns the menu when the customer sits or starts waiting. Subscriptions nest, so the
 * customer handling is built for each pair of camera entity and food menu entity. For each menu,
 * the starting local pose and the two tween variables are captured once and shared by every
 * customer's state handler. Each new state therefore kills the running tweens before starting its
 * own. Subscriptions are added to the disposers of the system and of the components they use.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System.Linq;
using System;
using Zenject;
using UnityEngine;
using DG.Tweening;

public class CustomerOrderingSystem : SystemBehaviour {

	[Inject]
	StreamSystem StreamSystem {get;set;}

	[Inject]
	CameraEntities CameraEntities {get;set;}
	
	IGroup FoodMenuEntities;
	IGroup CustomerEntities;
	IGroup CameraTargetEntities;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
		base.Initialize (eventSystem, poolManager, groupFactory);
		FoodMenuEntities = CreateGroup(typeof(FoodMenuComponent));
		CustomerEntities = CreateGroup(typeof(CharacterComponent), typeof(Animator));	
		CameraTargetEntities = CreateGroup(typeof(CameraTarget));
	}

	public override void OnEnable() {
		base.OnEnable ();

		CameraEntities.OnAdd().Subscribe (cameraEntity => {
			var cameraComponent = cameraEntity.GetComponent<CameraComponent>();
			// This table target is looked up once, when the camera entity is added, and is never
			// refreshed. It is null if no table target exists at that moment.
			var tableCameraTarget = CameraTargetEntities.Entities.Select(e => e.GetComponent<CameraTarget>()).Where(t=>t.Type == CameraTargetTag.Table).FirstOrDefault();
			
			FoodMenuEntities.OnAdd().Subscribe (foodMenuEntity => {
				var foodMenu = foodMenuEntity.GetComponent<FoodMenuComponent>();

				if (Devices.AspectRatio == AspectRatio.iPad4to3) {

					// The offset is a stored field, so this lowers it by 0.03 on the offset's y
					// axis each time a menu entity is added on a 4:3 device.
					foodMenu.Offset += -0.03f*Vector3.up;
				}
				
				
				Tweener FoodMenuMovementTween = null;
				Tweener FoodMenuRotationTween = null;
				// This is the pose the menu returns to when the customer sits or waits. It is
				// captured before any tween moves the menu.
				Vector3 originalFoodMenuPosition = foodMenu.Root.localPosition;
	            Quaternion originalFoodMenuRotation = foodMenu.Root.localRotation;

				CustomerEntities.OnAdd().Subscribe (entity => {
					var characterComponent = entity.GetComponent<CharacterComponent>();
					var animator = entity.GetComponent<Animator>();

					// The delay before a waiting customer's menu snaps back and is marked closed.
					var nonInteractableTimer = TimeSpan.FromSeconds(1);

					// DistinctUntilChanged ignores repeated values of the same state. The length
					// check runs on every change, so states are ignored while the menu has no
					// camera targets.
					characterComponent.State.DistinctUntilChanged().Where(_=>foodMenu.CameraTargets.Length > 0).Subscribe (state=> {
						if (state == CharacterState.Ordering) {
							
							// Picks the non-null target closest to this customer's world position.
							var target = foodMenu.CameraTargets.Where(t => t != null).OrderBy(t=>Vector3.Distance(characterComponent.transform.position, t.TargetTransform.position)).FirstOrDefault();
							cameraComponent.CameraTarget.Value = target;
							
							if (FoodMenuMovementTween != null) FoodMenuMovementTween.Kill();
							if (FoodMenuRotationTween != null) FoodMenuRotationTween.Kill();
							
                            // TransformVector applies the target's rotation and scale to the
                            // offset. For example, an offset of (0,0,0.2) on an unscaled target
                            // turned 90° about y becomes (0.2,0,0) in world space.
                            FoodMenuMovementTween = foodMenu.Root.DOMove(target.TargetTransform.position + target.TargetTransform.TransformVector(foodMenu.Offset),1.333f,false);
                            FoodMenuRotationTween = foodMenu.Root.DOLocalRotate(new Vector3 (15f, 0f, 0f),1.333f);

							foodMenu.IsOrdering.Value = true;
							foodMenu.IsClosed.Value = false;

						} else if (state == CharacterState.Sitting) {
							
							foodMenu.IsOrdering.Value = false;
							
							// The camera is moved back only if it is still on one of this menu's
							// targets. A target chosen elsewhere is left alone.
							if (foodMenu.CameraTargets.Contains(cameraComponent.CameraTarget.Value)) {
								cameraComponent.CameraTarget.Value = tableCameraTarget;
							}

							if (FoodMenuMovementTween != null) FoodMenuMovementTween.Kill();
							if (FoodMenuRotationTween != null) FoodMenuRotationTween.Kill();

							FoodMenuMovementTween = foodMenu.Root.DOLocalMove(originalFoodMenuPosition,1.8f,false);
							FoodMenuRotationTween = foodMenu.Root.DOLocalRotateQuaternion(originalFoodMenuRotation,1.8f);
							// IsClosed becomes true only when this tween finishes. If a later
							// state kills the tween first, the callback does not run.
							FoodMenuMovementTween.OnComplete(()=>foodMenu.IsClosed.Value = true);

						} else if (state == CharacterState.Waiting) {
							
							foodMenu.IsOrdering.Value = false;
							
							if (FoodMenuMovementTween != null) FoodMenuMovementTween.Kill();
							if (FoodMenuRotationTween != null) FoodMenuRotationTween.Kill();

							// After one second the menu snaps back with no tween. The timer is not
							// tied to later state changes.
							Observable.Timer(nonInteractableTimer)
								.Subscribe(_=>{
									foodMenu.Root.localPosition = originalFoodMenuPosition;
									foodMenu.Root.localRotation = originalFoodMenuRotation;
									foodMenu.IsClosed.Value = true;
								}).AddTo(Disposer).AddTo(foodMenu.Disposer);

						} else {
							// Any other state only clears the ordering flag and leaves the menu
							// where it is.
							foodMenu.IsOrdering.Value = false;
						}
					}).AddTo(Disposer).AddTo(foodMenu.Disposer).AddTo(cameraComponent.Disposer).AddTo(characterComponent.Disposer);

					// Every customer subscribes here, so a recipe selection makes each customer
					// currently ordering play the Agree animation.
					EventSystem.OnEvent<RecipeSelectedEvent>().Where(_=>characterComponent.State.Value == CharacterState.Ordering).Subscribe(_=> {
						animator.SetBool (AnimatorParameters.Agree, true);
					}).AddTo(Disposer).AddTo(foodMenu.Disposer).AddTo(characterComponent.Disposer);

				}).AddTo(Disposer).AddTo(foodMenu.Disposer).AddTo(cameraComponent.Disposer);

			}).AddTo(Disposer).AddTo(cameraComponent.Disposer);

		}).AddTo(Disposer);
	}
}
