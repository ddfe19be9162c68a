/*
 * Builds a waypoint step that writes State into the entity's CharacterComponent when the step
 * starts playing. The write sits in the OnStart of a zero-length tween, which is wrapped in a
 * Sequence.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Waypoint Sequence/Set Character State Sequence")]
public class SetCharacterStateSequence : WaypointSequence
{
    public CharacterState State;

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        // Returns null with a warning when there is no CharacterComponent to write to.
        if (!walkerEntity.HasComponent<CharacterComponent>())
        {
            Debug.LogWarning("No character component found for transition " + this.name);
            return null;
        }

        Transform transform = walkerEntity.GetComponent<ViewComponent>().Transforms[0];
        Animator animator = walkerEntity.GetComponent<Animator>();
        var character = walkerEntity.GetComponent<CharacterComponent>();
        var time = 0f;
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
    			.OnStart(() =>
    			{
    			    if (character != null)
    			    {
    				   // The assignment happens inside OnStart, so the state changes when the step
    				   // plays, not when GetSequence is called.
    				   character.State.Value = State;
    			    }
    			});

        return DOTween.Sequence().Append(sequence);
    }
}
