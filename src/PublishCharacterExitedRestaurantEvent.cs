/*
 * Builds a waypoint step that publishes a CharacterExitedRestaurantEvent for the walker entity
 * through the project-wide event system. GetSequence wraps a zero-length tween in a new DOTween
 * Sequence, and the tween's OnStart does the publishing, so the event fires when the step begins
 * to play.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Publish Character Exited Restaurant Sequence")]
public class PublishCharacterExitedRestaurantEvent : WaypointSequence
{
    private IEventSystem eventSystem;
    protected IEventSystem EventSystem
    {
        get
        {
            // Resolved from the Zenject project container on first use and cached for later calls.
            if (eventSystem == null)
            {
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }

            return eventSystem;
        }
    }

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        // The caller gets null instead of a sequence when the entity has no CharacterComponent,
        // and no event is published.
        if (!walkerEntity.HasComponent<CharacterComponent>())
        {
            Debug.LogWarning("No character component found for transition " + this.name);
            return null;
        }

        Transform transform = walkerEntity.GetComponent<ViewComponent>().Transforms[0];
        Animator animator = walkerEntity.GetComponent<Animator>();
        var character = walkerEntity.GetComponent<CharacterComponent>();
        var time = 0f;
        // The duration is read from time when the tween is built, so it is 0, and OnStart is the
        // tween's only effect.
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
    			.OnStart(() =>
    			{
    			    if (walkerEntity != null)
    			    {
    				   EventSystem.Publish(new CharacterExitedRestaurantEvent(walkerEntity));
    			    }
    			});

        return DOTween.Sequence().Append(sequence);
    }
}
