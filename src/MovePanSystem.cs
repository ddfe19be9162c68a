/*
 * Turns pointer input on each pan's grip into a pan offset that drives its Animator, and runs a
 * stir-fry that lightens and tosses the items the pan holds. When an entity with a PanComponent
 * and an Animator joins the group, reactive subscriptions are wired up. Dragging writes a clamped
 * Position, releasing tweens it back to zero, and a click without a drag starts the stir-fry.
 * Animation events raised by that same Animator then push slow items upward and end the stir-fry.
 * The Weightlessness map is shared by every pan handled here and holds each lowered gravity scale
 * until it is restored.
 */
using System;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;

public class MovePanSystem : SystemBehaviour
{
    private IGroup PanEntities;

    /// <summary>
    /// Items whose vertical speed is at or above this magnitude get no push from an AddForce event,
    /// so only items that are nearly still vertically are tossed.
    /// </summary>
    private const float ForceLimit = 0.1f;
    /// <summary>
    /// Compared with the string parameter of animation events from the pan's Animator; these two
    /// names select the toss handler and the end-of-stir-fry handler.
    /// </summary>
    private const string AddForce = "AddForce";
    private const string StirFryCompleted = "StirFryCompleted";

    /// <summary>
    /// Maps each item whose gravity scale was lowered for a stir-fry to its saved original scale
    /// and the subscription that restores it. The key check before adding keeps a second click from
    /// lowering an item again, which would throw on a duplicate key.
    /// </summary>
    private Dictionary<GravityScaleComponent, GravityData> Weightlessness =
        new Dictionary<GravityScaleComponent, GravityData>();

    /// <summary>
    /// How long after an item leaves the pan its gravity scale is restored.
    /// </summary>
    private TimeSpan DelayTime = TimeSpan.FromSeconds(2);

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        PanEntities = CreateGroup(typeof(PanComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Every subscription below is added to both the system's and the pan's Disposer, so it
        // ends when either of them is disposed.
        PanEntities.OnAdd()
            .Subscribe(entity =>
            {
                var animator = entity.GetComponent<Animator>();
                var pan = entity.GetComponent<PanComponent>();
                // Captured once when the pan is added, so each click sets the top to three times
                // this original height instead of compounding, and the completion handler can
                // restore it exactly.
                var colliderTop = pan.EdgeCollider.TopPoint.Value;

                Tweener tweener = null;

                // IsMoving is only switched on here and is switched off when the return tween
                // finishes; DistinctUntilChanged skips repeated equal positions.
                pan.Position.DistinctUntilChanged().Subscribe(pos =>
                    {
                        if (pos != Vector2.zero)
                        {
                            animator.SetBool(AnimatorParameters.IsMoving, true);
                        }

                        animator.SetFloat(AnimatorParameters.X, pos.x);
                        animator.SetFloat(AnimatorParameters.Y, pos.y);
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);

                pan.Grip
                    .OnDragAsObservable()
                    .Subscribe(e =>
                    {
                        // Each drag step adds the scaled pointer delta and clamps both axes to
                        // [-1, 1]; for example x 0.9 with delta 50 and DragFactor 0.01 gives 1.4,
                        // clamped to 1.
                        var x = Mathf.Clamp(pan.Position.Value.x + e.delta.x * pan.DragFactor, -1, 1);
                        var y = Mathf.Clamp(pan.Position.Value.y + e.delta.y * pan.DragFactor, -1, 1);

                        pan.Position.Value = new Vector2(x, y);
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);

                pan.Grip
                    .OnEndDragAsObservable()
                    .Subscribe(_ =>
                    {
                        // Killing without completing stops a previous return tween so two tweens
                        // never fight over Position, and that tween's OnComplete does not fire.
                        if (tweener != null)
                        {
                            tweener.Kill(false);
                        }

                        // Eases Position from wherever it was released back to zero over 0.2
                        // seconds; each step goes through Position, so the animator parameters
                        // follow the return.
                        tweener = DOTween.To(() => { return pan.Position.Value; },
                                x => { pan.Position.Value = x; },
                                new Vector2(0, 0),
                                0.2f)
                            .SetEase(Ease.OutQuad);

                        tweener.OnComplete(() => { animator.SetBool(AnimatorParameters.IsMoving, false); });
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);

                // Clicks that ended a drag are ignored, so releasing the grip after a drag does
                // not start a stir-fry.
                pan.Grip.OnPointerClickAsObservable()
                    .Where(e => { return !e.dragging; })
                    .Subscribe(e =>
                    {
                        // Raises the edge collider's top point for the stir-fry, for example from
                        // y 0.5 to 1.5.
                        pan.EdgeCollider.TopPoint.Value = new Vector3(colliderTop.x, 3 * colliderTop.y, colliderTop.z);
                        animator.SetBool(AnimatorParameters.IsStirFry, true);

                        for (var i = 0; i < pan.Absorb.Items.Count; i++)
                        {
                            var go = pan.Absorb.Items[i];
                            var gravityScaleComponent = go.GetComponent<GravityScaleComponent>();

                            // Items without a gravity component are skipped, as are items lowered
                            // by an earlier click, whose saved scale must stay the true original.
                            if (gravityScaleComponent == null || Weightlessness.ContainsKey(gravityScaleComponent))
                            {
                                continue;
                            }

                            var data = new GravityData(gravityScaleComponent);
                            data.OriginGravityScale = gravityScaleComponent.Scale.Value;

                            gravityScaleComponent.Scale.Value = 0.4f;

                            // The watcher matches only this item's removal, waits DelayTime, then
                            // restores the saved scale and drops the map entry; the key check
                            // covers an entry that was already removed.
                            data.Disposer = pan.Absorb.Items.ObserveRemove()
                                .Where(item => { return item.Value == go; })
                                .Delay(DelayTime)
                                .Subscribe(_ =>
                                {
                                    gravityScaleComponent.Scale.Value = data.OriginGravityScale;

                                    if (Weightlessness.ContainsKey(gravityScaleComponent))
                                    {
                                        Weightlessness.Remove(gravityScaleComponent);
                                    }
                                })
                                .AddTo(Disposer)
                                .AddTo(pan.Disposer)
                                .AddTo(gravityScaleComponent.Disposer);

                            Weightlessness.Add(gravityScaleComponent, data);
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);

                // Reacts only to events raised by this pan's Animator; each AddForce event pushes
                // every absorbed rigidbody that is nearly still vertically straight up.
                EventSystem.OnEvent<AnimationEventProxy>()
                    .Where(e =>
                    {
                        return e.Animator == animator &&
                               e.AnimationEvent.stringParameter == AddForce;
                    })
                    .ObserveOnMainThread()
                    .Subscribe(_ =>
                    {
                        for (var i = 0; i < pan.Absorb.Items.Count; i++)
                        {
                            var item = pan.Absorb.Items[i];
                            var rigidBody = item.GetComponent<Rigidbody>();

                            if (rigidBody == null)
                            {
                                continue;
                            }

                            if (Mathf.Abs(rigidBody.velocity.y) < ForceLimit)
                            {
                                // Scaling by mass gives each item the same acceleration whatever
                                // its weight; for example mass 2 and TapIntensity 100 apply a
                                // force of 200 upward.
                                var vector = Vector3.up * rigidBody.mass * pan.TapIntensity;
                                rigidBody.AddForce(vector);
                            }
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);

                EventSystem.OnEvent<AnimationEventProxy>()
                    .Where(e =>
                    {
                        return e.Animator == animator &&
                               e.AnimationEvent.stringParameter == StirFryCompleted;
                    })
                    .ObserveOnMainThread()
                    .Subscribe(_ =>
                    {
                        // Restores the collider top captured when the pan was added.
                        pan.EdgeCollider.TopPoint.Value = new Vector3(colliderTop.x, colliderTop.y, colliderTop.z);

                        for (var i = 0; i < pan.Absorb.Items.Count; i++)
                        {
                            var item = pan.Absorb.Items[i];
                            var gravityScaleComponent = item.GetComponent<GravityScaleComponent>();

                            if (gravityScaleComponent == null)
                            {
                                continue;
                            }

                            // Tracked items get their saved scale back, and their delayed-restore
                            // watcher is disposed so it cannot later overwrite the scale. Items
                            // that are not tracked, such as ones that arrived after the click, are
                            // set to 1.
                            if (Weightlessness.ContainsKey(gravityScaleComponent))
                            {
                                gravityScaleComponent.Scale.Value = Weightlessness[gravityScaleComponent].OriginGravityScale;
                                Weightlessness[gravityScaleComponent].Disposer.Dispose();
                                Weightlessness.Remove(gravityScaleComponent);
                            }
                            else
                            {
                                gravityScaleComponent.Scale.Value = 1;
                            }
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);
            })
            .AddTo(Disposer);
    }
}
