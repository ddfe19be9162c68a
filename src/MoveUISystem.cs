/*
 * Slides toggled UI panels between two positions along one axis. For each entity with both a move
 * component and a stage toggle, switching the toggle on sends the panel's Corner to the end
 * opposite its start corner, and switching it off sends it back. Every Corner change starts a
 * DOTween ease toward the matching Range end. The toggle is also switched off by clicks when
 * DismissOnClick is set, by the parent toggle turning off, and one frame after a child item icon's
 * toggle turns on.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveUISystem : SystemBehaviour {

	IGroup UIMoveEntities;
    IGroup InventoryItemEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
		base.Initialize(eventSystem, poolManager, groupFactory);
		UIMoveEntities = CreateGroup(typeof(UIMoveComponent), typeof(StageToggle));
        InventoryItemEntities = CreateGroup(typeof(InventoryItemComponent));
	}

	public override void OnEnable() {
		base.OnEnable();

		UIMoveEntities.OnAdd().Subscribe(entity => {
			UIMoveComponent uiMoveComponent = entity.GetComponent<UIMoveComponent>();
			StageToggle otherToggle = uiMoveComponent.transform.parent.GetComponent<StageToggle>();
            RectTransform rectTransform = uiMoveComponent.transform as RectTransform;
            StageToggle toggle = entity.GetComponent<StageToggle>();
			// Captured once when the entity is added, so it stays the home position no matter how
			// Corner changes later.
			UIMoveCorner startCorner = uiMoveComponent.Corner.Value;

            // Shared by the closures below: zero makes the next tween instant, and finishing a
            // tween restores it to the component's Duration.
            float duration = uiMoveComponent.Duration;

            InventoryItemEntities.OnAdd().Subscribe(inventoryItemEntity => {
                InventoryItemComponent inventoryItemComponent = inventoryItemEntity.GetComponent<InventoryItemComponent>();
                // Only items on the world UI layer that sit inside this panel are watched.
                if(inventoryItemComponent.gameObject.layer == LayerUtilities.WorldUILayer && inventoryItemComponent.transform.IsChildOf(uiMoveComponent.transform)) {

                    // get item icon's stage toggle
                    StageToggle[] stageToggles = inventoryItemComponent.GetComponentsInChildren<StageToggle>();
                    for(int i = 0; i < stageToggles.Length; i++) {

                        // toasting bouild's notepad document shouldn't be on bread window
                        if(stageToggles[i].GetComponent<DecorationItemComponent>() != null) {
                            // Returning ends handling of this item, so toggles listed after a
                            // decoration toggle get no subscription.
                            return;
                        }

                        // when the icon is toggled on, make cooking menu off
                        stageToggles[i].isOn.DistinctUntilChanged().Where(b => b).DelayFrame(1).Subscribe(b => {
                            toggle.IsOn = false;
                        }).AddTo(Disposer, uiMoveComponent.Disposer, inventoryItemComponent.Disposer);
                    }
                }
            }).AddTo(Disposer, uiMoveComponent.Disposer);

			Tweener tweener = null;

			// change state on click
			uiMoveComponent.OnPointerClickAsObservable()
				.Where(_ => uiMoveComponent.DismissOnClick)
				.Subscribe(_ => {
                toggle.IsOn = !toggle.IsOn;

            }).AddTo(Disposer, uiMoveComponent.Disposer);           

			// change state when other toggles on
			otherToggle.isOn.DistinctUntilChanged().Where(b => !b && toggle.IsOn).Subscribe(_ => {
                // Zeroing duration makes the close that follows jump straight to the start
                // position instead of animating.
                duration = 0;
                toggle.IsOn = false;
			}).AddTo(Disposer, otherToggle.Disposer);

			// The first value is skipped so the initial toggle state does not move the panel.
			toggle.isOn.DistinctUntilChanged().Skip(1).Subscribe(b => {
				
				if(b) {
					if(uiMoveComponent.StartAxis == UIMoveAxis.Horizontal) {
						if(startCorner == UIMoveCorner.LowerLeft || startCorner == UIMoveCorner.UpperLeft) {
							uiMoveComponent.Corner.Value = UIMoveCorner.LowerRight;
						} else {
							uiMoveComponent.Corner.Value = UIMoveCorner.LowerLeft;
						}
					} else {
						if(startCorner == UIMoveCorner.LowerLeft || startCorner == UIMoveCorner.LowerRight) {
							uiMoveComponent.Corner.Value = UIMoveCorner.UpperLeft;
						} else {
							uiMoveComponent.Corner.Value = UIMoveCorner.LowerLeft;
						}
					}	
				} else {
					uiMoveComponent.Corner.Value = startCorner;
				}
			}).AddTo(Disposer, uiMoveComponent.Disposer);

			// tween the position
			uiMoveComponent.Corner.DistinctUntilChanged().Subscribe(c => {

				Vector2 endValue = Vector2.zero;
				// Only the left or right half of the corner matters on the horizontal axis, and
				// only lower or upper on the vertical one.
				if(uiMoveComponent.StartAxis == UIMoveAxis.Horizontal) {
					if(c == UIMoveCorner.LowerLeft || c == UIMoveCorner.UpperLeft) {
						endValue = new Vector2(uiMoveComponent.Range.MinValue, 0);
					} else {
						endValue = new Vector2(uiMoveComponent.Range.MaxValue, 0);
					}
				} else {
					if(c == UIMoveCorner.LowerLeft || c == UIMoveCorner.LowerRight) {
						endValue = new Vector2(0, uiMoveComponent.Range.MinValue);
					} else {
						endValue = new Vector2(0, uiMoveComponent.Range.MaxValue);
					}
				}

				// scale the duration by the remaining distance
				duration = (duration > 0 ? uiMoveComponent.Duration : 0) * Vector2.Distance(rectTransform.anchoredPosition, endValue) / Mathf.Abs(uiMoveComponent.Range.MaxValue - uiMoveComponent.Range.MinValue);

				if(tweener != null && tweener.IsPlaying()) {
					// Kill() stops the running tween where it is, without running its OnComplete,
					// so the new tween starts from the current position with the duration above.
					tweener.Kill();
				}

				// The duration set just above is proportional to the distance left: with Range 0
				// to 400, Duration 0.5 and the panel at 100 heading to 400, it is 0.5 × 300 / 400
				// = 0.375.
				tweener = DOTween.To(() => rectTransform.anchoredPosition, setter => rectTransform.anchoredPosition = setter, endValue, duration);
				tweener.SetEase(Ease.OutQuad);
				// Completion snaps exactly to the end value and restores the full duration, so a
				// zero set by the parent toggle applies to one move only.
				tweener.OnComplete(() => {
					rectTransform.anchoredPosition = endValue;
					duration = uiMoveComponent.Duration;
					tweener = null;
				});

			}).AddTo(Disposer, uiMoveComponent.Disposer);
		}).AddTo(Disposer);
	}
}
