/*
 * Drives a stove knob: taps, or drags in the direction that steps the heat, on a stove's touch
 * area raise a stored heat value through four levels. Each change of that value turns the knob,
 * swaps the light material, sets the animator and publishes events. All wiring is done in OnEnable
 * once a camera entity and a stove entity have both been added. Input counts only while the camera
 * is idle on the stove, and heat resets to zero when the camera settles elsewhere.
 */
using Zenject;
using AlphaECS;
using AlphaECS.Unity;
using System;
using UnityEngine;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

public class StoveSystem : SystemBehaviour
{
	[Inject]
	public CameraEntities CameraGroup;

	IGroup stoveGroup;

	Fabric.EventManager FabricManager {
		get { 
			return Fabric.EventManager.Instance;
		} 
	}

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);
		stoveGroup = CreateGroup (typeof(InteractableComponent),
			typeof(StoveComponent),
			typeof(AlphaECS.Unity.ViewComponent),
			typeof(Animator));
	}

	public override void OnEnable ()
	{
		base.OnEnable ();

		// CombineLatest runs this lambda for the newest camera and stove pair each time either
		// stream reports an entity after both have reported one. The empty Subscribe at the end
		// keeps the chain alive, and the returned value is ignored.
		CameraGroup.OnAdd().CombineLatest (stoveGroup.OnAdd (), (cameraEntity, entity) => {
			var interactableComponent = entity.GetComponent<InteractableComponent>();
			var cookerViewComponent = entity.GetComponent<ViewComponent>();
			var stoveComponent = entity.GetComponent<StoveComponent>();
			var animator = entity.GetComponent<Animator>();

			var camera = cameraEntity.GetComponent<CameraComponent>();
			var mainCamera = cameraEntity.GetComponent<Camera>();

			// initial state
			animator.SetInteger(AnimatorParameters.BBQState, 0);

			camera.State
			.DistinctUntilChanged()
			.Where(e => e == CameraState.Idle && camera.CameraTarget.Value.Type != CameraTargetTag.Stove)
			.Subscribe(_ => {
				stoveComponent.stoveHeat.Value = 0f;
			})
			.AddTo(Disposer)
			.AddTo(cookerViewComponent.Disposer);

			// Written by the pointer-down handler and read on pointer-up, so a drag is measured
			// from where the press began.
			Vector3 startPosition = Vector3.zero;

			interactableComponent.TouchAreas.Where(t => t != null).FirstOrDefault()
			.OnPointerDownAsObservable()
			.Subscribe(e => {
				startPosition = e.position;
			})
			.AddTo(Disposer)
			.AddTo(cookerViewComponent.Disposer);

			// A click yields true, and a pointer-up yields true only for a qualifying drag.
			// Throttle passes a value only after 0.1 s without another one, so rapid presses
			// collapse into one step.
			interactableComponent.TouchAreas.Where(t => t != null).FirstOrDefault()
			.OnPointerClickAsObservable()
			.Select(_ => true)
			.Merge(
				interactableComponent.TouchAreas.Where(t => t != null).FirstOrDefault()
				.OnPointerUpAsObservable()
				.Select(e => {
					// Both pointer positions are set to the knob's screen depth, so only the
					// on-screen turn around the knob counts. For example, with TuningAngle 30, a
					// 45° turn in the stepping direction counts and a 20° turn does not.
					var startPoint = mainCamera.WorldToScreenPoint(stoveComponent.Button.position);
					var startDir = new Vector3(startPosition.x, startPosition.y, startPoint.z) - startPoint;
					var endDir = new Vector3(e.position.x, e.position.y, startPoint.z) - startPoint;
					var angle = Vector3.Angle(startDir, endDir);

					if (angle > stoveComponent.TuningAngle) {
						var cross = Vector3.Cross(startDir, endDir);

						// A negative z cross product means the drag turned clockwise around the
						// knob; the opposite direction never steps the heat.
						if (cross.z < 0) {
							return true;
						}
					}
					return false;
				})
			)
			.Where(b => b && camera.CameraTarget.Value.Type == CameraTargetTag.Stove && camera.State.Value == CameraState.Idle)
			.Throttle(TimeSpan.FromSeconds(0.1f))
			.Subscribe(_ => {
				var heat = stoveComponent.stoveHeat.Value;
				// Heat rises in thirds of maxHeat and wraps at the top, so with maxHeat 9 it goes
				// 0, 3, 6, 9, 0. Approximately tolerates float error from adding thirds.
				if (Mathf.Approximately(heat, stoveComponent.maxHeat)) {
					heat = 0f;
				} else {
					heat += stoveComponent.maxHeat / 3f;
				}

				stoveComponent.stoveHeat.Value = heat;
			})
				.AddTo(Disposer)
				.AddTo(cookerViewComponent.Disposer);
			var targetTransform = cookerViewComponent.Transforms[0];

			var heatStrength = 0f;

			stoveComponent.stoveHeat.DistinctUntilChanged()
			.Where(x => targetTransform.gameObject.activeSelf)
			.Subscribe(heat => {
				// The level is the number of whole thirds: with maxHeat 9 and heat 6 it is 2. The
				// knob angle, the animator state and heatStrength all follow this level.
				var targetState = Mathf.FloorToInt(heat/(stoveComponent.maxHeat/3));

				// toggle handler
				stoveComponent.Button.localEulerAngles = new Vector3(0f,targetState*stoveComponent.TuningAngle,0f);

				var targetMaterial = stoveComponent.Light.GetComponent<MeshRenderer>().material;

				EventSystem.Publish<StoveButtonClickedEvent>(new StoveButtonClickedEvent(heat));

				// animation
				animator.SetInteger(AnimatorParameters.BBQState, targetState);
				// material
				if (targetState > 0) {
					targetMaterial = stoveComponent.LightMaterials[0];
				} else {
					targetMaterial = stoveComponent.LightMaterials[1];
				}

				stoveComponent.Light.GetComponent<MeshRenderer>().material = targetMaterial;

				// Levels 0 to 3 map to strengths 0, 0.5, 1.5 and 2.5. Any other level keeps the
				// previous strength, because heatStrength lives outside this handler for this
				// stove.
				switch (targetState) {
				case 0:
					heatStrength = 0f;
					break;
				case 1:
					heatStrength = 0.5f;
					break;
				case 2:
					heatStrength = 1.5f;
					break;
				case 3:
					heatStrength = 2.5f;
					break;
				}

				EventSystem.Publish<StoveHeatChangedEvent>(new StoveHeatChangedEvent(heatStrength));

			})
			.AddTo(Disposer)
			.AddTo(cookerViewComponent.Disposer);
			return true;
		}).Subscribe()
		.AddTo(Disposer);
	}
}
