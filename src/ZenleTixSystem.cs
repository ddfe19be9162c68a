/*
 * Places and animates the ZenleTix entity according to what the camera is targeting. A camera
 * transition to a MichelinAward target picks a random animation anchor, and leaving that target
 * clears the anchor once the camera is Idle again. CurrentAnimationAnchor is the shared state: the
 * camera logic writes it, and its own subscription moves the Animator to the anchor and switches
 * trigger bools. CombineLatest pairs the newest camera entity with the newest ZenleTix entity, and
 * the selector sets up both subscriptions each time either group adds one.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;
using Random = UnityEngine.Random;

public class ZenleTixSystem : SystemBehaviour
{
    [Inject] public CameraEntities CameraGroup;

    private IGroup ZenleTixGroup;

    public ZenleTixSystem()
    {
    }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        {
            ZenleTixGroup = base.CreateGroup(typeof(ZenleTixComponent), typeof(Animator));
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        CameraGroup.OnAdd()
            .CombineLatest(ZenleTixGroup.OnAdd(), (cameraEntity, entity) =>
            {
                var ZenleTix = entity.GetComponent<ZenleTixComponent>();
                var animator = entity.GetComponent<Animator>();
                var camera = cameraEntity.GetComponent<CameraComponent>();
                // Remembers the last non-default trigger that was set so a return to the default
                // anchor can clear it; the empty start value skips clearing before any anchor is
                // used.
                var lastTrigger = string.Empty;
                
                ZenleTix.CurrentAnimationAnchor
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    // A null anchor, or one without a transform, falls back to Default, whose
                    // Anchor must be set.
                    if (a == null || a.Anchor == null)
                    {
                        animator.transform.position = ZenleTix.Default.Anchor.position;
                        animator.transform.rotation = ZenleTix.Default.Anchor.rotation;
                        animator.SetBool(ZenleTix.Default.Trigger, true);
                        if (lastTrigger != null && !lastTrigger.Equals(string.Empty))
                        {
                            animator.SetBool(lastTrigger, false);
                        }
                    }
                    else
                    {
                        animator.transform.position = a.Anchor.position;
                        animator.transform.rotation = a.Anchor.rotation;
                        animator.SetBool(ZenleTix.Default.Trigger, false);
                        animator.SetBool(a.Trigger, true);
                        lastTrigger = a.Trigger;
                    }
                })
                .AddTo(base.Disposer)
                .AddTo(ZenleTix.Disposer);

                // Pairwise emits only from the second distinct target on, giving the previous and
                // current targets, so the very first target is ignored.
                camera.CameraTarget
                .DistinctUntilChanged()
                .Pairwise()
                .Subscribe(pair =>
                {
                    if (camera.State.Value == CameraState.Transitioning && camera.CameraTarget.Value.Type == CameraTargetTag.MichelinAward)
                    {
                        var animationAnchors = ZenleTix.AnimationAnchors;
                        // With a previous target, anchors are sorted by distance to it and the
                        // nearest one is skipped. For example, with anchors at distances 2, 5 and
                        // 9, only the 5 and 9 anchors can be picked. The integer Random.Range
                        // excludes its maximum, so the index stays within the list, which needs at
                        // least two anchors here.
                        if (pair.Previous != null)
                        {
                            animationAnchors = ZenleTix.AnimationAnchors.OrderBy(a => Vector3.Distance(a.Anchor.position, pair.Previous.TargetTransform.position))
                            .Skip(1)
                            .ToList();
                        }
                        var randomAnchor = animationAnchors[Random.Range(0, animationAnchors.Count())];
                        ZenleTix.CurrentAnimationAnchor.Value = randomAnchor;
                    }
                    else if (camera.CameraTarget.Value.Type != CameraTargetTag.MichelinAward)
                    {
                        // Each move away from MichelinAward subscribes to the camera state. The
                        // anchor is cleared at the next Idle, and TakeWhile ends this subscription
                        // at the first state value seen after the anchor is null.
                        camera.State.DistinctUntilChanged().TakeWhile(_ => ZenleTix.CurrentAnimationAnchor.Value != null)
                        .Where(s => s == CameraState.Idle)
                        .Subscribe(s => {
                            ZenleTix.CurrentAnimationAnchor.Value = null;
                        })
                        .AddTo(base.Disposer)
                        .AddTo(ZenleTix.Disposer);
                    }
                })
                .AddTo(base.Disposer)
                .AddTo(ZenleTix.Disposer);
                // The selector's return value is unused; the empty Subscribe is what keeps the
                // combined chain running.
                return true;
            })
            .Subscribe()
            .AddTo(base.Disposer);
    }
}
