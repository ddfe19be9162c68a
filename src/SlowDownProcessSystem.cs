/*
 * Watches the drag target of each entity that has both tap components. When a new non-null target
 * has a HeatableComponent, its GrillSpeed falls each frame for as long as it remains the target.
 * When the target changes, the per-frame loop completes and GrillSpeed is restored to the value
 * captured at the start. Disposing the loop early restores it as well.
 */
using System.Linq;
using AlphaECS.Unity;
using UniRx;
using UnityEngine.EventSystems;
using UnityEngine;
using System;
using UniRx.Triggers;
using AlphaECS;
using DG.Tweening;
using UnityEngine.Rendering;
using DG.Tweening.Core.Easing;

// 식히기 모드 & Update문 사용 시스템입니다.
public class SlowDownProcessSystem : SystemBehaviour
{
    #region PRIVATE PROPERTIES

    private IGroup DragTapEntities { get; set; }
    #endregion

    #region INITIALIZE
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        DragTapEntities = CreateGroup(typeof(BarbecueTapComponent), typeof(DragTapComponent));
    }
    #endregion

    #region EVENT HANDLERS

    public override void OnEnable()
    {
        base.OnEnable();

        // Units per second, since it is multiplied by Time.deltaTime.
        const float slowDownSpeed = 0.2f;
        DragTapEntities.OnAdd().Subscribe(entity =>
        {
            var dragTapComponent = entity.GetComponent<DragTapComponent>();

            // DistinctUntilChanged runs before the null filter, so a change from A to null and
            // back to A starts a fresh loop for A, while re-reporting A alone does not.
            dragTapComponent.Target
                .DistinctUntilChanged()
                .Where(t => t != null)
                .Subscribe(t =>
                {
                    var heatable = t.GetComponent<HeatableComponent>();
                    if (heatable != null)
                    {
                        // Captured once per target, before any slowing, and written back when the
                        // loop ends.
                        var originSpeed = heatable.GrillSpeed;

                        // Checked every frame; the loop completes on the first frame where the
                        // target differs or the heatable reads as null.
                        Observable.EveryUpdate()
                        .TakeWhile(_ => dragTapComponent.Target.Value == t && heatable != null)
                        .DoOnCompleted(() =>
                        {
                            // Runs when TakeWhile ends the sequence normally.
                            heatable.GrillSpeed = originSpeed;
                        })
                        .DoOnCancel(() =>
                        {
                            // Runs when the subscription is disposed before completion through
                            // either disposer.
                            heatable.GrillSpeed = originSpeed;
                        })
                        .Subscribe(_ =>
                        {
                            // For example, a speed of 1 with a deltaTime of 0.02 becomes 1 - 0.2 ×
                            // 0.02 = 0.996; a starting value above 1 is clamped down to 1 on the
                            // first frame.
                            heatable.GrillSpeed = Mathf.Clamp01(heatable.GrillSpeed -= slowDownSpeed * Time.deltaTime);
                        })
                        .AddTo(Disposer)
                        .AddTo(dragTapComponent.Disposer);

                    }
                })
                .AddTo(Disposer)
                .AddTo(dragTapComponent.Disposer);
        })
        .AddTo(Disposer);
    }
    #endregion

}
