/*
 * Builds a waypoint step that pauses the walker's waypoint sequence until its animator enters the
 * state named by StatePath. OnEnable hashes the path once. When the step's tween starts, it pauses
 * CurrentWaypointSequence and subscribes once to AnimatorStateEvent, keeping only Enter events for
 * this animator whose PathHash matches. The first match plays the waypoint sequence again. The
 * subscription belongs to the view's Disposer.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/WaitFor Animator StateEnter Sequence")]
public class WaitForAnimatorStateEnterSequence : WaypointSequence
{
    /// <summary>
    /// Compared with each event's PathHash through its hash, so the text must give exactly the path
    /// whose hash the events carry.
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
        // Hashed here once. GetSequence and the event filter use only the cached StateHash.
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

        // The tween lasts 0.75 seconds. How long the waypoint sequence is held depends on when the
        // Enter event arrives.
        var time = .75f;
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
    			.OnStart(() =>
    			{
    				// If there is no current waypoint sequence, nothing is paused or subscribed,
    				// and the step only waits its duration.
    				if (walker != null && walker.CurrentWaypointSequence != null)
    				{
    					// The pause comes before the subscription, so the walker is already
    					// stopped when the filter starts matching.
    					walker.CurrentWaypointSequence.Pause();
    
                        EventSystem
                            .OnEvent<AnimatorStateEvent>()
                            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Enter && evt.PathHash == StateHash)
                            .First()
                            .ObserveOnMainThread()
                            .Subscribe(_ =>
                            {
                                // CurrentWaypointSequence is read when the event arrives, so the
                                // sequence current at that moment is the one played.
                                if (walker != null)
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
