/*
 * Drives transitions between camera targets for the first camera entity in Cameras. When that
 * camera's CameraTarget changes to a new non-null target, it sets the state to Transitioning and
 * builds a DOTween sequence. The sequence comes from an override on the new target keyed to the
 * previous target, or else from the target's default sequence delegate, and the state goes back to
 * Idle when it completes. While the camera moves, the far clip plane widens to the larger of the
 * two targets' values, and the culling mask switches to the new target's layers halfway through
 * the tween. The Sequence field and the previous-target local are shared across every change.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

// 摄像系统，转场。
public class CameraTransitionSystem : SystemBehaviour
{
    [Inject]
    public CameraEntities Cameras { get; set; } // 所有摄像机
    /// <summary>
    /// Interactable entities that carry a CameraTarget, searched to find the entity behind a
    /// target.
    /// </summary>
    private IGroup CameraTargets { get; set; } // 所有摄像机目标
    /// <summary>
    /// The sequence now running; it is killed before a new one replaces it.
    /// </summary>
    private Sequence Sequence;
    // 初始化系统，创建所有摄像机目标
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        CameraTargets = CreateGroup(
            typeof(InteractableComponent),
            typeof(CameraTarget)
        );
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // 第一次摄像机创建出来的时候触发
        Cameras.OnAdd()
            .First()
            .Subscribe(entity =>
            {
                var nestedCamera = entity.GetComponent<NestedCamera>();
                var cameraComponent = entity.GetComponent<CameraComponent>();
                var mainCamera = entity.GetComponent<Camera>();
                
                foreach (var c in mainCamera.GetComponentsInChildren<Camera>())
                {
                    // Sets the field of view on the main camera and on each child camera: 40 on a
                    // 16:10 monitor, 35 otherwise.
                    c.fieldOfView = Devices.AspectRatio == AspectRatio.Monitor16to10 ? 40 : 35;
                }
                
                // Kept across emissions so the next transition can read overrides and clip planes
                // from the target it leaves.
                CameraTarget previousCameraTarget = null;
                // If the camera target changed
                cameraComponent.CameraTarget
                    .DistinctUntilChanged()
                    // If the camera target has not been lost
                    .Where(target => target != null)
                    // transition to the new camera target and stop observing on dispose
                    .Subscribe(target =>
                    {
                        // DistinctUntilChanged lets A, null, A through and the null is filtered
                        // out, so this check drops the repeated A.
                        if (target == previousCameraTarget)
                        {
                            return;
                        }
                        // Uses the group's entity for this target when there is one, and otherwise
                        // the entity on the target's own EntityBehaviour.
                        var t = CameraTargets.Entities.Where(e => e.GetComponent<CameraTarget>() == target).FirstOrDefault();
                        if (t == null)
                        {
                            t = target.GetComponent<EntityBehaviour>().Entity;
                        }
                        // State is transitioning
                        cameraComponent.State.Value = CameraState.Transitioning;
                        // 转场的时候，摄像机的视野取最大值
                        if (previousCameraTarget != null)
                        {
                            mainCamera.farClipPlane =
                                 Mathf.Max(target.FarClipPlane, previousCameraTarget.FarClipPlane);
                        }
                        // Kill the tweening transitions
                        if (Sequence != null)
                        {
                            // The previous target's CompleteOnKill option decides whether the
                            // killed sequence jumps to its end.
                            Sequence.Kill(previousCameraTarget.SequenceOptions.CompleteOnKill);
                        }

                        // Get transition overrides
                        var transition = target.Overrides
                            .Where(ct => ct.Target == previousCameraTarget)
                            .FirstOrDefault();

                        // Timing comes from the override when one matches the previous target and
                        // from the target's own options otherwise; the old sequence is passed to
                        // the delegate.
                        float delay = transition != null ? transition.Options.Delay : target.SequenceOptions.Delay;
                        float duration = transition != null ? transition.Options.Duration : target.SequenceOptions.Duration;

                        if (transition != null)
                        {
                            Sequence = transition.Delegate.GetSequence(this, Sequence, entity, t, transition.Options);
                        }
                        else
                        {
                            Sequence = target.SequenceDelegate.GetSequence(this, Sequence, entity, t, target.SequenceOptions);
                        }

                        // With a delay of 0.5 and a duration of 2, the mask switches after 1.5
                        // seconds; TakeWhile drops the switch if the camera has moved to another
                        // target by then.
                        Observable.Timer(TimeSpan.FromSeconds(delay + duration * 0.5f))
                            .TakeWhile(_ => target == cameraComponent.CameraTarget.Value)
                            .Subscribe(_ =>
                            {
                                mainCamera.cullingMask = (int)target.layerMask;
                            })
                            .AddTo(Disposer)
                            .AddTo(cameraComponent.Disposer);

                        // When the transition is complete...
                        Sequence.OnComplete(() =>
                        {
                            // State is no longer transitioning
                            cameraComponent.State.Value = CameraState.Idle;
                            // After the move, the far clip plane narrows to the new target's own
                            // value.
                            mainCamera.farClipPlane = target.FarClipPlane;
                        });
                        // This is updated only after the sequence is built, so the override lookup
                        // above still saw the old target.
                        previousCameraTarget = target;
                    })
                    .AddTo(Disposer)
                    .AddTo(nestedCamera.Disposer);
            })
            .AddTo(Disposer);
    }
}
