/*
 * A waypoint step asset that pauses a walker until a meal has finished and is no longer blocked.
 * When the step's 0.75-second tween starts, it pauses the walker's current sequence and waits for
 * the first FinishedEatingMealEvent. It then waits one more frame, followed by the first false
 * value of that event's IsBlocked, before resuming the walker.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Wait For Finished Eating Event Sequence")]
public class WaitForFinishedEatingEventSequence : WaypointSequence
{
    IEventSystem eventSystem;
    IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                // Resolved from the project container on first use and cached in the field.
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }
            return eventSystem;
        }
    }

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        if (!walkerEntity.HasComponent<ViewComponent>())
        {
            Debug.LogWarning("No view component found for transition " + this.name);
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
        float WaitTime = .75f;
        // Tweens a local from 0.75 to 0 over 0.75 seconds; the sequence uses it for its length and
        // OnStart hook.
        var waitForFinishedEating = DOTween.To(() => WaitTime, x => WaitTime = x, 0, WaitTime);
        var sequence = DOTween.Sequence();
        sequence.Append(waitForFinishedEating);
        // Shared with the OnStart callback; once the walker has resumed, a later start of this
        // tween no longer pauses it.
        bool hasFired = false;
        waitForFinishedEating.OnStart(() =>
        {
            if (walker != null && walker.CurrentWaypointSequence != null && !hasFired)
            {
                walker.CurrentWaypointSequence.Pause();
                // Takes the first FinishedEatingMealEvent from any source. DelayFrame(1) defers
                // the IsBlocked check to the next frame, and the inner chain completes after
                // IsBlocked's first false value.
                EventSystem.OnEvent<FinishedEatingMealEvent>()
                    .First()
                    .DelayFrame(1)
                    .SelectMany(evt => evt.IsBlocked
                                            .DistinctUntilChanged()
                                            .Where(isBlocked => !isBlocked)
                                            .FirstOrDefault())
                    .Subscribe((isBlocked) =>
                   {
                       // Resumes only if the walker still has a sequence, and only then marks the
                       // step as fired.
                       if (walker != null && walker.CurrentWaypointSequence != null)
                       {
                           walker.CurrentWaypointSequence.Play();
                           hasFired = true;
                       }
                   }).AddTo(walker.Disposer);
            }
        });
        return sequence;
    }
}
