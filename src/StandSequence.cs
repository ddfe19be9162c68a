/*
 * Builds a waypoint step that makes a seated walker stand and holds the waypoint sequence until
 * the Stand animation state exits. It works like SitSequence in reverse. On start it pauses
 * CurrentWaypointSequence, listens once for this animator's Stand exit event, turns root motion on
 * and clears the Sitting flag. When the event arrives, root motion goes off and the waypoint
 * sequence plays again.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Stand Sequence")]
public class StandSequence : WaypointSequence
{
    private IEventSystem eventSystem;
    private IEventSystem EventSystem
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

        Transform transform = walkerEntity.GetComponent<ViewComponent>().Transforms[0];
        Animator animator = walkerEntity.GetComponent<Animator>();
        WalkerComponent walker = walkerEntity.GetComponent<WalkerComponent>();
        // Fetched for its Disposer, which owns the event subscription below. SitSequence ties its
        // subscription to the animator instead.
        ViewComponent viewComponent = walkerEntity.GetComponent<ViewComponent>();

        // Wait till the standing animation finishes
        var time = .5f;
        // The tween itself lasts half a second. The pause in OnStart lasts until the Stand exit
        // event arrives.
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
    			.OnStart(() =>
    			{
                    // With no walker, no waypoint sequence or no animator, the step does nothing
                    // beyond waiting its half second.
                    if (walker != null && walker.CurrentWaypointSequence != null && animator != null)
                    {
                        // While the event is pending, the walker stays in place. If the Stand exit
                        // event never arrives, the waypoint sequence stays paused.
                        walker.CurrentWaypointSequence.Pause();

                        EventSystem
                            .OnEvent<AnimatorStateEvent>()
                            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Exit && evt.PathHash == CharacterStates.Stand)
                            .First()
                            .ObserveOnMainThread()
			                .Subscribe(_ =>
			                {
				                // Rechecked because the references may be cleared before the
				                // animation finishes. Play continues the waypoint sequence from
				                // where Pause stopped it.
				                if (animator != null && walker != null && walker.CurrentWaypointSequence != null)
				                {
                                    animator.applyRootMotion = false;
                                    // Resume walking down the path
				                    walker.CurrentWaypointSequence.Play();
				                }
			                })
			                .AddTo(viewComponent.Disposer);

                        // Make the stand animation work
            		    animator.applyRootMotion = true;

                        // This is the parameter change that the Stand exit event is awaited for,
                        // so it is made after the listener is in place.
                        animator.SetBool(AnimatorParameters.Sitting, false);
                    }
                });

        return DOTween.Sequence().Append(sequence);
    }
}
