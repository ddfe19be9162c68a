/*
 * Builds a sequence that moves and rotates a light to a LightTarget's transform over one shared
 * duration. It returns null with a warning if the target entity lacks a Light or the data entity
 * lacks a LightTarget.
 */
using UnityEngine;
using DG.Tweening;
using AlphaECS;
using AlphaECS.Unity;

[CreateAssetMenuAttribute(menuName = "Light Sequence/Light Tween Sequence")]
public class LightTweenSequence : SequenceDelegate
{
    public override Sequence GetSequence(ISystem system, Sequence sequencer, IEntity sequenceTarget,
        IEntity sequenceData, SequenceOptions options)
    {
        if (!sequenceTarget.HasComponent<Light>())
        {
            Debug.LogWarning("No target found for sequence " + name);
            return null;
        }

        if (!sequenceData.HasComponent<LightTarget>())
        {
            Debug.LogWarning("No data found for sequence " + name);
            return null;
        }

        var light = sequenceTarget.GetComponent<Light>();
        var target = sequenceData.GetComponent<LightTarget>();

        var xyz = light.transform.DOMove(target.transform.position, options.Duration);

        var r = light.transform.DORotate(target.transform.rotation.eulerAngles, options.Duration);

        var sequence = DOTween.Sequence();
        // Join puts both tweens at time zero, so position and rotation change together over
        // Duration, and SetDelay then holds the whole sequence back by Delay.
        sequence.Join(xyz)
            .Join(r);

        sequence.SetDelay(options.Delay);
        return sequence;
    }
}
