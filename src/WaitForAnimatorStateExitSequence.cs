/*
 * Builds a waypoint step that holds the walker's waypoint sequence until its animator leaves the
 * state named by StatePath. OnEnable hashes the path once. When the step's tween starts, it pauses
 * CurrentWaypointSequence and subscribes once to AnimatorStateEvent, filtered on this animator,
 * the Exit state and that hash. The first matching event plays the waypoint sequence again. The
 * subscription belongs to the view's Disposer.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/WaitFor Animator StateExit Sequence")]
public class WaitForAnimatorStateExitSequence : WaypointSequence
{
    /// <summary>
    /// Matched through its hash against each event's PathHash, so it must name exactly the state
    /// whose exit is awaited.
    /// </summary>
    public string StatePath;
    private int StateHash;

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

    void OnEnable()
    {
        // Computed once when the asset is enabled. A StatePath changed later is not seen until
        // OnEnable runs again.
        StateHash = Animator.StringToHash(StatePath);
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
        ViewComponent viewComponent = walkerEntity.GetComponent<ViewComponent>();

        // The step lasts half a second. The actual hold on the waypoint sequence lasts until the
        // Exit event arrives.
        var time = .5f;
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
    			.OnStart(() =>
    			{
    				// Without a walker, a waypoint sequence or an animator, nothing is paused or
    				// awaited, and the step simply runs out.
    				if (walker != null && walker.CurrentWaypointSequence != null && animator != null)
    				{
    					// Stopping the walker first means it stays put however long the animator
    					// takes to leave the state.
    					walker.CurrentWaypointSequence.Pause();
    
                        EventSystem
                            .OnEvent<AnimatorStateEvent>()
                            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Exit && evt.PathHash == StateHash)
                            .First()
                            .ObserveOnMainThread()
                            .Subscribe(_ =>
                            {
                                // Checked again because the walker's waypoint sequence may have
                                // changed or been cleared while the exit was pending.
                                if (walker != null && walker.CurrentWaypointSequence != null)
                                {
                                    // Resume walking down the path
                                    walker.CurrentWaypointSequence.Play();
                                }
                            })
                            .AddTo(viewComponent.Disposer);
    				}
    			});

        return DOTween.Sequence().Append(sequence);
    }
}
