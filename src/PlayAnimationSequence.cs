/*
 * Builds a short sequence that pauses the walker's current waypoint sequence, plays a named
 * animator state, and resumes the walker once an AnimatorStateEvent reports that state exiting.
 * The state hash is computed from AnimationName when the asset is enabled. The method returns null
 * with a warning when the walker lacks a view, animator or walker component.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Play Animation Sequence")]
public class PlayAnimationSequence : WaypointSequence
{
    public string AnimationName;
    int AnimationHash;
    IEventSystem eventSystem;

    /// <summary>
    /// Resolved from the project container on first access and cached once the result is non-null.
    /// </summary>
    IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }

            return eventSystem;
        }
    }

    private void OnEnable()
    {
        // A change to AnimationName after enabling has no effect until the asset is enabled again
        // and the hash is recomputed.
        AnimationHash = Animator.StringToHash(AnimationName);
    }

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        if (!walkerEntity.HasComponent<ViewComponent>())
        {
            Debug.LogWarning("No view component found for transition " + name);
            return null;
        }

        if (!walkerEntity.HasComponent<Animator>())
        {
            Debug.LogWarning("No animator found for transition " + name);
            return null;
        }

        if (!walkerEntity.HasComponent<WalkerComponent>())
        {
            Debug.LogWarning("No walker component found for transition " + name);
            return null;
        }

        var character = walkerEntity.GetComponent<ViewComponent>()
            .Transforms[0];

        var animator = walkerEntity.GetComponent<Animator>();
        var walker = walkerEntity.GetComponent<WalkerComponent>();
        var viewComponent = walkerEntity.GetComponent<ViewComponent>();

        // Half-second placeholder tween; the real work happens in its OnStart.
        var time = 0.5f;
        Tween tween = DOTween.To(() => time, x => time = x, 0, time);
        tween.OnStart(() =>
        {
            if (animator != null && walker != null && walker.CurrentWaypointSequence != null)
            {
                walker.CurrentWaypointSequence.Pause();
                animator.Play(AnimationHash);

                // Only the first matching exit event for this animator and state resumes the
                // walker. The subscription is disposed with the view's disposer or when the
                // animator is destroyed, so a removed walker gets no late resume.
                EventSystem.OnEvent<AnimatorStateEvent>()
                    .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Exit &&
                                  evt.PathHash == AnimationHash)
                    .First()
                    .ObserveOnMainThread()
                    .Subscribe(_ =>
                    {
                        if (walker != null && walker.CurrentWaypointSequence != null)
                        {
                            walker.CurrentWaypointSequence.Play();
                        }
                    })
                    .AddTo(viewComponent.Disposer)
                    .AddTo(animator);
            }
        });

        var sequence = DOTween.Sequence();

        return sequence.Append(tween);
    }
}
