/*
 * Builds a zero-length sequence that, when it starts, publishes a CharacterEnteredRestaurantEvent
 * carrying the walker entity. The event system comes lazily from the project container. The method
 * returns null with a warning only when the entity lacks a character component.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Publish Character Entered Restaurant Sequence")]
public class PublishCharacterEnteredRestaurantEvent : WaypointSequence
{
    IEventSystem eventSystem;

    protected IEventSystem EventSystem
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
        if (!walkerEntity.HasComponent<CharacterComponent>())
        {
            Debug.LogWarning("No character component found for transition " + name);
            return null;
        }

        var character = walkerEntity.GetComponent<ViewComponent>()
            .Transforms[0];

        var animator = walkerEntity.GetComponent<Animator>();
        var characterComponent = walkerEntity.GetComponent<CharacterComponent>();

        var time = 0f;
        // The zero-length tween exists for its OnStart, so the event fires when the sequence
        // starts playing rather than when it is built.
        Tween tween = DOTween.To(() => time, x => time = x, 0, time);
        tween.OnStart(() =>
        {
            if (walkerEntity != null)
            {
                EventSystem.Publish(new CharacterEnteredRestaurantEvent(walkerEntity));
            }
        });

        var sequence = DOTween.Sequence();

        return sequence.Append(tween);
    }
}
