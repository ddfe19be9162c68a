/*
 * Builds a waypoint step that makes the walker sit and holds the waypoint sequence until the sit
 * animation ends. When its half-second tween starts, it pauses CurrentWaypointSequence and
 * subscribes once to this animator's exit from the Sit state. It then sets the animator parameters
 * for sitting. When that exit event arrives, root motion is turned off and the waypoint sequence
 * plays again.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Sit Sequence")]
public class SitSequence : WaypointSequence
{
    /// <summary>
    /// Written to the animator's SeatPosition integer parameter when sitting begins.
    /// </summary>
    public int SeatPosition;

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

        // The step itself lasts half a second. How long CurrentWaypointSequence stays paused
        // depends on the Sit exit event, not on this value.
        var time = .5f;
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
    			.OnStart(() =>
    			{
                    // When the walker or animator is missing, nothing is paused or set, and the
                    // step just runs its half second.
                    if (walker != null && animator != null)
                    {
                        // Listening starts before the parameters below are set. First takes a
                        // single matching event and ends the subscription. AddTo ties the
                        // subscription to the animator's object, so it is disposed if that object
                        // is destroyed first.
                        walker.CurrentWaypointSequence.Pause();

                        // Resume walking after we finish sitting
                        EventSystem
                            .OnEvent<AnimatorStateEvent>()
                            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Exit && evt.PathHash == CharacterStates.Sit)
                            .First()
                            .ObserveOnMainThread()
            			    .Subscribe(_ =>
            			    {
            				    // Checked again because the animator, the walker or its waypoint
            				    // sequence may be gone by the time the Sit state exits.
            				    if (animator != null && walker != null && walker.CurrentWaypointSequence != null)
            				    {
                                    animator.applyRootMotion = false;
                                    // Resume walking down the path
            				        walker.CurrentWaypointSequence.Play();
            				    }
            			    })
            			    .AddTo(animator);

        		        // Walking is cleared before Sitting is set, so the animator is not asked
        		        // to walk and sit at once.
        		        animator.SetBool(AnimatorParameters.Walking, false);
                        animator.SetInteger(AnimatorParameters.SeatPosition, SeatPosition);
        		        // Root motion is on only while sitting, which lets the animation clips
        		        // move the character. The exit handler above turns it back off.
        		        animator.applyRootMotion = true;

                        animator.SetBool(AnimatorParameters.Sitting, true);
                    }
                });

        return DOTween.Sequence().Append(sequence);
    }
}
