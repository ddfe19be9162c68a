/*
 * A waypoint step asset that halts a walker's current waypoint sequence until the walker's
 * Animator reports entering a given state. GetSequence checks that the entity has a view, an
 * Animator and a walker. It then returns a DOTween sequence holding a half-second tween whose only
 * job is its OnStart hook. That hook pauses the walker's sequence and waits for the first matching
 * AnimatorStateEvent from the shared event system, which resumes it.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/WaitFor Animator StateMachineEnter Sequence")]
public class WaitForAnimatorStateMachineEnterSequence : WaypointSequence
{
    IEventSystem eventSystem;
    IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                // Resolved from Zenject's project container on first use and cached afterwards.
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }
            return eventSystem;
        }
    }

    public string StatePath;
    int StateHash;

    void OnEnable()
    {
        // Hashed once when the asset is enabled; AnimatorStateEvent.PathHash is compared against
        // this value, not against the string.
        StateHash = Animator.StringToHash(StatePath);
    }

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        if (!walkerEntity.HasComponent<ViewComponent>())
        {
            Debug.LogWarning("No view component found for transition " + this.name);
            // Null means this step yields no sequence.
            return null;
        }
        if (!walkerEntity.HasComponent<Animator>())
        {
            Debug.LogWarning("No animator found for transition " + this.name);
            return null;
        }
        if (!walkerEntity.HasComponent<WalkerComponent>())
        {
            Debug.LogWarning("No walker component found for transition " + this.name);
            return null;
        }
        var playerTransform = walkerEntity.GetComponent<ViewComponent>().Transforms[0];
        var animator = walkerEntity.GetComponent<Animator>();
        var walker = walkerEntity.GetComponent<WalkerComponent>();
        float WaitTime = .5f;
        // Tweens a throwaway local from 0.5 to 0 over 0.5 seconds, giving the sequence a length
        // and a start hook.
        var waitForStateMachineEnter = DOTween.To(() => WaitTime, x => WaitTime = x, 0, WaitTime).OnStart(() =>
        {
            if (walker != null && walker.CurrentWaypointSequence != null && animator != null)
            {
                // Paused before subscribing so the walk does not continue past this step while
                // waiting.
                walker.CurrentWaypointSequence.Pause();
                // First() ends the subscription after one matching Enter event for this Animator,
                // and ObserveOnMainThread runs the resume on Unity's main thread.
                EventSystem.OnEvent<AnimatorStateEvent>()
                           .Where(evt => evt.Animator == animator &&
                                         evt.State == AnimatorState.Enter &&
                                         evt.PathHash == StateHash)
                           .First()
                           .ObserveOnMainThread()
                           .Subscribe(_ =>
                           {
                                               // Rechecked at event time rather than relying on the
                                               // start-time check. The subscription is tied to the
                                               // Animator's lifetime through AddTo.
                                               if (walker != null && walker.CurrentWaypointSequence != null)
                                               {
                                                   walker.CurrentWaypointSequence.Play();
                                               }
                           }).AddTo(animator);
            }
        });
        var sequence = DOTween.Sequence();
        return sequence.Append(waitForStateMachineEnter);
    }
}
