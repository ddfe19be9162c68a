/*
 * Builds a zero-length sequence that, when it starts, clears the walking animation flag and pauses
 * the walker's path sequence. It returns null with a warning if the walker entity lacks a view, an
 * animator or a walker component. Nothing here resumes the path.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Pause Movement Sequence")]
public class PauseMovementSequence : WaypointSequence
{
    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        if (!walkerEntity.HasComponent<ViewComponent>())
        {
            Debug.LogWarning("No view component found for transition " + name);
            return null;
        }

        if (!walkerEntity.HasComponent<Animator>())
        {
            Debug.LogWarning("No animator found for transition " + name);
            return null;
        }

        if (!walkerEntity.HasComponent<WalkerComponent>())
        {
            Debug.LogWarning("No walker component found for transition " + name);
            return null;
        }

        var character = walkerEntity.GetComponent<ViewComponent>()
            .Transforms[0];

        var animator = walkerEntity.GetComponent<Animator>();
        var walker = walkerEntity.GetComponent<WalkerComponent>();

        var time = 0f;
        // A tween from zero to zero over zero seconds is only a hook, so the pause runs in OnStart
        // at the moment the sequence plays rather than when it is built.
        Tween tween = DOTween.To(() => time, x => time = x, 0, time);
        tween.OnStart(() =>
        {
            if (animator != null && walker != null && walker.PathSequence != null)
            {
                animator.SetBool(AnimatorParameters.Walking, false);
                walker.PathSequence.Pause();
            }
        });
        
        var sequence = DOTween.Sequence();
        
        return sequence.Append(tween);
    }
}
