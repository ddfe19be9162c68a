/*
 * Builds a waypoint step that sets one animator bool parameter, named by ParameterName, to Value
 * at the moment the step starts. OnEnable hashes the name once. GetSequence's zero-length tween
 * passes that cached hash to Animator.SetBool from its OnStart.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Waypoint Sequence/Set Animator Bool Sequence")]
public class SetAnimatorBool : WaypointSequence
{
    public string ParameterName;
    public bool Value;
    /// <summary>
    /// This cached hash is the only form of ParameterName that GetSequence uses.
    /// </summary>
    private int ParameterHash;

    void OnEnable()
    {
        // Only the name present when OnEnable runs is hashed. A later change to ParameterName has
        // no effect until OnEnable runs again.
        ParameterHash = Animator.StringToHash(ParameterName);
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
        var time = 0f;
        // time is 0, so the tween finishes at once and serves only to run OnStart when the step
        // plays.
        var sequence = DOTween.To(() => { return time; }, x => { time = x; }, 0f, time)
           .OnStart(() =>
           {
               if (animator != null)
               {
                   // Value is read inside OnStart, so the asset's setting at play time is used,
                   // not its setting at build time.
                   animator.SetBool(ParameterHash, Value);
               }
           });

        return DOTween.Sequence().Append(sequence);
    }
}
