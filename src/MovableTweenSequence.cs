/*
 * Moves a movable object to a target transform and keeps its rigidbody kinematic during the move
 * so physics does not fight the tween. It also sets the object active or inactive at start and on
 * completion, using the target's flags. The method returns null with a warning when either
 * required component is missing.
 */
using UnityEngine;
using DG.Tweening;
using AlphaECS;
using AlphaECS.Unity;

[CreateAssetMenuAttribute(menuName = "Movable Sequence/Movable Tween Sequence")]
public class MovableTweenSequence : SequenceDelegate
{
    public override Sequence GetSequence(ISystem system, Sequence sequencer, IEntity sequenceTarget,
        IEntity sequenceData, SequenceOptions options)
    {
        if (!sequenceTarget.HasComponent<MovableComponent>())
        {
            Debug.LogWarning("No target found for sequence " + name);
            return null;
        }

        if (!sequenceData.HasComponent<MovableTargetComponent>())
        {
            Debug.LogWarning("No data found for sequence " + name);
            return null;
        }

        var movable = sequenceTarget.GetComponent<MovableComponent>();
        var target = sequenceData.GetComponent<MovableTargetComponent>();

        var rigidBody = sequenceTarget.GetComponent<Rigidbody>();
        // Recorded before the override so that the kill callback can restore it; the value is
        // false when there is no rigidbody.
        var wasKinematic = rigidBody != null && rigidBody.isKinematic;

        if (rigidBody != null)
        {
            rigidBody.isKinematic = true;
        }

        // Applied now as well as in OnStart, so the object already has its start state while the
        // delay runs.
        movable.gameObject.SetActive(target.ActiveOnStart);
        var xyz = movable.transform.DOMove(target.TargetTransform.position, options.Duration);

        var sequence = DOTween.Sequence();
        sequence.Join(xyz);

        sequence.OnStart(() => { movable.gameObject.SetActive(target.ActiveOnStart); });

        // A kill for a new target, as well as the end of the sequence, gives the body back its
        // own physics state.
        sequence.OnKill(() =>
        {
            if (rigidBody != null)
            {
                rigidBody.isKinematic = wasKinematic;
            }
        });

        sequence.OnComplete(() =>
        {
            // The object may be destroyed before the sequence completes, and Unity's overloaded
            // null check catches that case.
            if (movable == null)
            {
                return;
            }

            movable.gameObject.SetActive(target.ActiveOnComplete);
        });

        sequence.SetDelay(options.Delay);
        return sequence;
    }
}
