/*
 * Drives each deep fryer's basket from pointer input and heat changes, and reacts to items
 * absorbed by the fryer. When an entity with both heater and fryer components joins the group,
 * per-fryer local state (the current tween, a 0–1 drag value and a dragging flag) is captured by
 * closures shared across the pointer handlers. Pointer down seeds the drag value, dragging moves
 * the basket, and pointer up snaps it with a tween. Absorbed items get a gloss tween and, in
 * half-second batches, trigger oil smoke placed at their average position.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class DeepFryerSystem : SystemBehaviour
{
	public float BasketDragSpeed = .01f;

	public float TweenDuration = .5f;

	public PhysicMaterial LowFrictionMaterial;

	private IGroup m_deepFryers;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		m_deepFryers = CreateGroup(typeof(HeaterComponent), typeof(DeepFryerComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		m_deepFryers.OnAdd().Subscribe(entity =>
		{
			var deepFryer = entity.GetComponent<DeepFryerComponent>();
			var absorb = deepFryer.GetComponentInChildren<AbsorbComponent>();
			var heater = entity.GetComponent<HeaterComponent>();

			// The pot's local position is used as the basket's lowered end, and the basket's
			// starting position as its raised end.
			var basketBottomPosition = deepFryer.Pot.localPosition;
			var basketTopPosition = deepFryer.Basket.localPosition;

			var basketTween = default(Tweener);
			// 0 means the top end and 1 the bottom end, matching the Lerp order in the drag
			// handler.
			var basketPosition = 0f;
			var isDragging = false;

			deepFryer.Grip.OnPointerDownAsObservable().Subscribe(_ =>
			{
				if (basketTween != null)
				{
					basketTween.Kill();
					basketTween = null;
				}

				var nextPosition = deepFryer.Basket.FindClosestPosition(true, basketBottomPosition, basketTopPosition);
				// Seeds the drag value from whichever end the basket is nearest, so a drag
				// continues from that end.
				basketPosition = nextPosition == basketTopPosition ? 0 : 1;
				isDragging = false;
			}).AddTo(Disposer);

			deepFryer.Grip.OnDragAsObservable().Subscribe(evt =>
			{
				// Dragging up (positive delta.y) lowers the value toward the top; with speed .01,
				// a 50 pixel upward drag subtracts 0.5. Vector3.Lerp clamps its t, so the basket
				// stays between the two ends even when this value leaves 0–1.
				basketPosition -= evt.delta.y * BasketDragSpeed;
				deepFryer.Basket.transform.localPosition = Vector3.Lerp(basketTopPosition, basketBottomPosition, basketPosition);
			}).AddTo(Disposer).AddTo(deepFryer.Disposer);

			deepFryer.Grip.OnBeginDragAsObservable().Subscribe(evt =>
			{
				isDragging = true;
			}).AddTo(Disposer).AddTo(deepFryer.Disposer);

			deepFryer.Grip.OnPointerUpAsObservable().Subscribe(_ =>
			{
				if (basketTween != null)
				{
					basketTween.Kill();
				}

				var nextPosition = Vector3.zero;
				// A real drag snaps to the nearer end, while a plain tap toggles to the farther
				// end.
				if (isDragging)
				{
					nextPosition = deepFryer.Basket.FindClosestPosition(true, basketBottomPosition, basketTopPosition);
				}
				else
				{
					nextPosition = deepFryer.Basket.FindFarthestPosition(true, basketBottomPosition, basketTopPosition);
				}

				basketTween = deepFryer.Basket.DOLocalMoveY(nextPosition.y, TweenDuration);

				// Only the lowered basket gets the low-friction material; any other target clears
				// it.
				if (nextPosition == basketBottomPosition)
				{
					deepFryer.BasketBottom.material = LowFrictionMaterial;
				}
				else
				{
					deepFryer.BasketBottom.material = null;
				}
			}).AddTo(Disposer).AddTo(deepFryer.Disposer);

			// DistinctUntilChanged plus Pairwise fires only on a change from 0 to non-zero, and
			// never on the first value alone, so the basket drops once each time the deep-fry heat
			// is switched on.
			heater.HeatIntensity
				.DistinctUntilChanged()
				.Pairwise()
				.Where(heatIntensity => heatIntensity.Previous == 0 && heatIntensity.Current != 0 && heater.HeatType.Value == HeatType.DeepfryPot)
				.Subscribe(_ =>
				{
					if (basketTween != null)
					{
						basketTween.Kill();
					}

					basketTween = deepFryer.Basket.DOLocalMoveY(basketBottomPosition.y, TweenDuration);
				}).AddTo(Disposer);

			if (absorb != null)
			{
				absorb.Items.ObserveAdd().Subscribe(items =>
				{
					var go = items.Value;
					if (go == null)
					{
						return;
					}

					var glossyComponent = go.GetComponent<GlossyComponent>();
					if (glossyComponent == null)
					{
						return;
					}

					var glossyValue = glossyComponent.Glossy;

					// Tweens the item's gloss from its value at absorption up to 1 over 5 seconds.
					DOTween.To(() => glossyValue, x => glossyComponent.Glossy = x, 1, 5);
				}).AddTo(Disposer).AddTo(deepFryer.Disposer);

				// Items count for smoke only while the fryer has smoke particles, is heated and
				// has the basket below its top position.
				absorb.Items.ObserveAdd()
					.Where(_ => deepFryer.OilSmokeParticles != null && heater.HeatIntensity.Value > 0 && deepFryer.Basket.localPosition.y < basketTopPosition.y)
					.Buffer(StaticVariables.TS_0_5)
					.Where(l => l.Count > 0)
					.Subscribe(list =>
					{
						if (!deepFryer.OilSmokeParticles.gameObject.activeSelf)
						{
							deepFryer.OilSmokeParticles.gameObject.SetActive(true);
						}
						deepFryer.OilSmokeParticles.Play();

						var positions = list.Select(e => e.Value.transform.position).ToArray();

						var averagePosition = new Vector3(
							positions.Average(v => v.x),
							positions.Average(v => v.y),
							positions.Average(v => v.z)
						);

						deepFryer.OilSmokeParticles.transform.position = averagePosition;

						// The particle scale follows the batch size but stays within 1–3: two
						// items give scale 2, five items give 3.
						var scale = Mathf.Clamp(positions.Length, 1, 3);
						deepFryer.OilSmokeParticles.transform.localScale = Vector3.one * scale;
					}).AddTo(Disposer).AddTo(deepFryer.Disposer);
			}
		}).AddTo(Disposer);
	}
}
