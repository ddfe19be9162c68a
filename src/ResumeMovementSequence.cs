/*
 * Builds a waypoint step that sets the animator's Walking flag and plays the walker's PathSequence
 * again when the step starts. GetSequence needs a view, an Animator and a WalkerComponent on the
 * entity. If any of them is missing, it logs a warning and returns null.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Waypoint Sequence/Resume Movement Sequence")]
public class ResumeMovementSequence : WaypointSequence
{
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
        var time = 0f;
        // A zero-length tween is used as a hook: nothing is animated, and OnStart does all the
        // work when the sequence reaches this step.
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
           .OnStart(() =>
        	{
        		// PathSequence is read when the step starts, not when it is built. If it is null
        		// at that moment, neither the Walking flag nor the path is touched.
        		if (animator != null && walker != null && walker.PathSequence != null)
        		{
				    animator.SetBool(AnimatorParameters.Walking, true);
        			// Resume walking down the path
        			walker.PathSequence.Play();
        		}
        	});

        return DOTween.Sequence().Append(sequence);
    }
}
