/*
 * Links each pan's heater to visual effects: heat intensity drives the oil level on the Oil
 * animator, the gloss of absorbed items, and a smoke particle placed where items arrive. It
 * handles entities that carry both a PanComponent and a HeaterComponent, and it wires nothing
 * unless the pan has an Oil object. A heat change restarts tweens instead of stacking them, with
 * one oil tween per pan and one gloss tweener per absorbed item. The gloss tweeners are held in a
 * per-pan map that is cleared as items leave the absorb list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class PanSystem : SystemBehaviour
{
    private IGroup panGroup;

    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        panGroup = CreateGroup(typeof(PanComponent), typeof(HeaterComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        panGroup.OnAdd()
            .Subscribe(entity =>
            {
                var pan = entity.GetComponent<PanComponent>();
                var heater = entity.GetComponent<HeaterComponent>();

                if (pan.Oil != null)
                {
                    var oilAnimator = pan.Oil.GetComponent<Animator>();
                    Tweener oilTween = null;

                    // Skips heat changes while the oil animator is inactive or disabled; each
                    // change kills the running oil tween and starts a new one.
                    heater.HeatIntensity.DistinctUntilChanged()
                        .Where(_ => { return oilAnimator.isActiveAndEnabled; })
                        .Subscribe(f =>
                        {
                        if (oilTween != null)
                        {
                            oilTween.Kill(false);
                        }

                        // Read once, so the new tween starts from the oil level reached so far.
                        var oil = oilAnimator.GetFloat(AnimatorParameters.Oil);
                        // The target is intensity times 33, reached over two seconds, and each
                        // written value is clamped to [0, 1]. Intensity 0.02 aims at 0.66, while
                        // 0.05 aims at 1.65, so the written value holds at 1 once the tween passes
                        // 1. Writes are skipped once the oil object is no longer active in the
                        // hierarchy.
                        oilTween = DOTween.To(() => { return oil; },
                                x =>
                                {
                                    if (oilAnimator != null && oilAnimator.gameObject.activeInHierarchy)
                                    {
                                        oilAnimator.SetFloat(AnimatorParameters.Oil, Mathf.Clamp01(x));
                                    }
                                },
                                f * 33,
                                2f);
                    })
                    .AddTo(Disposer)
                    .AddTo(pan.Disposer);

                    // Gloss and smoke are wired only when an AbsorbComponent exists under the pan.
                    var absorb = pan.GetComponentInChildren<AbsorbComponent>();

                    if (absorb != null)
                    {
                        // One gloss tweener per item, local to this pan.
                        var glossyTweeners = new Dictionary<GameObject, Tweener>();

                        absorb.Items.ObserveAdd()
                            .Subscribe(e =>
                            {
                                var go = e.Value;

                                if (go == null)
                                {
                                    return;
                                }

                                var glossyComponent = go.GetComponent<GlossyComponent>();

                                if (glossyComponent == null)
                                {
                                    return;
                                }

                                // Each glossy item follows heat changes until a change arrives
                                // after it has left the absorb list; TakeWhile checks membership
                                // at each emission, so that change ends the subscription.
                                heater.HeatIntensity.DistinctUntilChanged()
                                    .TakeWhile(_ => { return absorb.Items.Contains(go); })
                                    .Subscribe(f =>
                                    {
                                    // The running tween for this item is killed first so that only
                                    // one tween writes its Glossy value.
                                    if (glossyTweeners.ContainsKey(go))
                                    {
                                        var tweener = glossyTweeners[go];
                                        if (tweener != null)
                                        {
                                            tweener.Kill();
                                        }
                                    }

                                    // At zero heat no new tween starts, leaving the gloss where
                                    // the killed tween stopped.
                                    if (f == 0)
                                    {
                                        return;
                                    }

                                    // Gloss rises from its current value to 1 over 10 *
                                    // HeatConductivity / intensity seconds; intensity 2 and
                                    // conductivity 0.5 give 2.5 seconds, and doubling the heat
                                    // halves the time.
                                    var newTweener = DOTween.To(() => { return glossyComponent.Glossy; },
                                            x => { glossyComponent.Glossy = x; },
                                            1,
                                            10f / (f / heater.HeatConductivity));

                                    if (glossyTweeners.ContainsKey(go))
                                    {
                                        glossyTweeners[go] = newTweener;
                                    }
                                    else
                                    {
                                        glossyTweeners.Add(go, newTweener);
                                    }
                                })
                                    .AddTo(Disposer)
                                    .AddTo(pan.Disposer)
                                    .AddTo(glossyComponent.Disposer);
                            })
                            .AddTo(Disposer)
                            .AddTo(pan.Disposer);

                        // When an item leaves, its gloss tween is killed and forgotten, so the
                        // gloss freezes at its current value.
                        absorb.Items.ObserveRemove().Subscribe(e =>
                            {
                                var go = e.Value;

                                if (go == null)
                                {
                                    return;
                                }

                                var glossyComponent = go.GetComponent<GlossyComponent>();

                                if (glossyComponent == null)
                                {
                                    return;
                                }

                                if (glossyTweeners.ContainsKey(go))
                                {
                                    var tweener = glossyTweeners[go];

                                    if (tweener != null)
                                    {
                                        tweener.Kill();
                                    }

                                    glossyTweeners.Remove(go);
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(pan.Disposer);

                        // An addition counts toward smoke only if the pan has a smoke particle and
                        // the heater is on at the moment of adding. Additions are gathered over
                        // each TS_0_5 window, and empty windows are dropped.
                        absorb.Items.ObserveAdd()
                            .Where(_ => { return pan.OilSmokeParticle != null && heater.HeatIntensity.Value > 0; })
                            .Buffer(StaticVariables.TS_0_5)
                            .Where(l => { return l.Count > 0; })
                            .Subscribe(list =>
                            {
                            if (!pan.OilSmokeParticle.gameObject.activeSelf)
                            {
                                pan.OilSmokeParticle.gameObject.SetActive(true);
                            }

                            pan.OilSmokeParticle.Play();

                            // Positions are read when the window closes, and the smoke sits at
                            // their average; items at x 0 and x 2 put it at x 1.
                            var points = list.Select(e => e.Value.transform.position).ToArray();
                            var position = new Vector3(points.Average(v => { return v.x; }),
                                points.Average(v => { return v.y; }),
                                points.Average(v => { return v.z; }));

                            pan.OilSmokeParticle.transform.position = position;

                            // Scale grows with the number of items in the window, from 1 up to 3,
                            // so five items still give 3.
                            var scale = Mathf.Clamp(points.Length, 1, 3);
                            pan.OilSmokeParticle.transform.localScale = Vector3.one * scale;
                        })
                            .AddTo(Disposer)
                            .AddTo(pan.Disposer);
                    }
                }
            })
            .AddTo(Disposer);
    }
}
