/*
 * A waypoint step asset that halts a walker's current waypoint sequence until the walker's
 * Animator reports leaving a given state. After checking for a view, an Animator and a walker,
 * GetSequence returns a DOTween sequence with a half-second tween. When that tween starts, it
 * pauses the walker's sequence. It then listens on the shared event system for the first matching
 * AnimatorStateEvent, which resumes it.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/WaitFor Animator StateMachineExit Sequence")]
public class WaitForAnimatorStateMachineExitSequence : WaypointSequence
{
    IEventSystem eventSystem;
    IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                // Resolved from Zenject's project container on the first access and then reused.
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }
            return eventSystem;
        }
    }

    public string StatePath;
    int StateHash;

    void OnEnable()
    {
        // Computed once on enable and compared with each event's PathHash.
        StateHash = Animator.StringToHash(StatePath);
    }

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        if (!walkerEntity.HasComponent<ViewComponent>())
        {
            Debug.LogWarning("No view component found for transition " + this.name);
            // A null return means this step produces no sequence.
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
        // Counts a local from 0.5 to 0 in 0.5 seconds; the tween exists for its length and its
        // OnStart callback.
        var waitForStateMachineEnter = DOTween.To(() => WaitTime, x => WaitTime = x, 0, WaitTime).OnStart(() =>
        {
            if (walker != null && walker.CurrentWaypointSequence != null && animator != null)
            {
                // The walker's sequence stays paused until the Exit event for StateHash arrives on
                // this walker's Animator.
                walker.CurrentWaypointSequence.Pause();
                // First() completes after one match, so each start of this tween resumes the
                // walker at most once.
                EventSystem.OnEvent<AnimatorStateEvent>()
                           .Where(evt => evt.Animator == animator &&
                                         evt.State == AnimatorState.Exit &&
                                         evt.PathHash == StateHash)
                           .First()
                           .ObserveOnMainThread()
                           .Subscribe(_ =>
                           {
                               // Checked again when the event arrives. The subscription is added
                               // to the walker's Disposer, so it ends when the walker is disposed.
                               if (walker != null && walker.CurrentWaypointSequence != null)
                                   {
                                       walker.CurrentWaypointSequence.Play();
                                   }
                           }).AddTo(walker.Disposer);
            }
        });
        var sequence = DOTween.Sequence();
        return sequence.Append(waitForStateMachineEnter);
    }
}
