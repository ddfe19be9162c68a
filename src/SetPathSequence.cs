/*
 * Builds a waypoint step that points the walker at a different PathComponent. Unlike the other
 * steps, this one makes its change inside GetSequence itself, and the returned sequence holds only
 * an empty zero-length tween.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Waypoint Sequence/Set Path Sequence")]
public class SetPathSequence : WaypointSequence
{
    public PathComponent Path;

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

        WalkerComponent walker = walkerEntity.GetComponent<WalkerComponent>();

        // The path changes when the sequence is built, before it plays. If GetSequence is called
        // ahead of time, the walker switches paths early.
        walker.Path.Value = this.Path;

        var time = 0f;
        // This tween has no OnStart and lasts zero seconds. It only gives the caller a non-empty
        // sequence to append.
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time);

        return DOTween.Sequence().Append(sequence);
    }
}
