/*
 * Builds a sequence that moves, rotates and zooms the nested camera's three transforms toward a
 * camera target together, all with InOutCubic easing. It returns null with a warning when the
 * target lacks a nested camera or the data lacks a camera target.
 */
using UnityEngine;
using DG.Tweening;
using AlphaECS;
using AlphaECS.Unity;

[CreateAssetMenuAttribute(menuName = "Camera Sequence/Tween Camera Sequence")]
public class TweenCameraSequence : CameraSequence
{
    public override Sequence GetSequence(ISystem system, Sequence sequencer, IEntity sequenceTarget,
        IEntity sequenceData, SequenceOptions options)
    {
        if (!sequenceTarget.HasComponent<NestedCamera>())
        {
            Debug.LogWarning("No nested camera found for sequence " + name);
            return null;
        }

        if (!sequenceData.HasComponent<CameraTarget>())
        {
            Debug.LogWarning("No camera target found for sequence " + name);
            return null;
        }

        var nestedCamera = sequenceTarget.GetComponent<NestedCamera>();
        var target = sequenceData.GetComponent<CameraTarget>();

        var xy = nestedCamera.TranslationTransform
            .DOMove(target.TargetTransform.position, options.Duration)
            .SetEase(Ease.InOutCubic);

        var r = nestedCamera.RotationTransform
            .DOLocalRotate(target.TargetTransform.rotation.eulerAngles, options.Duration)
            .SetEase(Ease.InOutCubic);

        // The zoom is the zoom transform's local z, and its local x and y are reset to 0.
        var z = nestedCamera.ZoomTransform
            .DOLocalMove(new Vector3(0, 0, target.Zoom), options.Duration)
            .SetEase(Ease.InOutCubic);

        var sequence = DOTween.Sequence();
        sequence.Join(xy).Join(r).Join(z);
        // Killing the parent sequencer kills this sequence too, so the camera move stops when the
        // sequence that started it is cancelled.
        sequencer.OnKill(() => { sequence.Kill(); });

        sequence.SetDelay(options.Delay);
        return sequence;
    }
}
