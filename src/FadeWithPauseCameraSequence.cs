/*
 * Builds a camera cut hidden behind a fade. The mask fades to opaque, the nested camera jumps to
 * the target while it is hidden, a pause holds, and the mask fades back. The method returns null
 * with a warning if the target entity lacks the fade or nested camera component, or if the data
 * entity lacks a camera target.
 */
using UnityEngine;
using DG.Tweening;
using AlphaECS;
using AlphaECS.Unity;

[CreateAssetMenu(menuName = "Camera Sequence/Fade With Pause Camera Sequence")]
public class FadeWithPauseCameraSequence : CameraSequence
{
    public override Sequence GetSequence(ISystem system, Sequence sequencer, IEntity sequenceTarget,
        IEntity sequenceData, SequenceOptions options)
    {
        if (!sequenceTarget.HasComponent<CameraVFXComponent>())
        {
            Debug.LogWarning("No fade component found for transition " + name);
            return null;
        }

        if (!sequenceTarget.HasComponent<NestedCamera>())
        {
            Debug.LogWarning("No nested camera found for transition " + name);
            return null;
        }

        if (!sequenceData.HasComponent<CameraTarget>())
        {
            Debug.LogWarning("No camera target found for sequence " + name);
            return null;
        }

        var cameraFade = sequenceTarget.GetComponent<CameraVFXComponent>();
        var nestedCamera = sequenceTarget.GetComponent<NestedCamera>();
        var target = sequenceData.GetComponent<CameraTarget>();


        var fadeOut = cameraFade.CameraMask.DOFade(1, options.Duration * 0.1f);

        // Each fade takes 10% of Duration and this wait takes 80%, so the whole sequence lasts
        // Delay plus Duration; with a Duration of 2 that is 0.2 + 1.6 + 0.2 seconds.
        var time = options.Duration * 0.8f;
        var waitTween = DOTween.To(() => time, x => time = x, 0, time);
        
        var fadeIn = cameraFade.CameraMask.DOFade(0, options.Duration * 0.1f);
        // Moving the camera when the fade-out completes, rather than when the sequence is built,
        // keeps the jump out of view because the mask is fully opaque by then.
        fadeOut.OnComplete(() =>
        {
            nestedCamera.TranslationTransform.position = target.TargetTransform.position;
            nestedCamera.RotationTransform.localRotation = target.TargetTransform.rotation;
            nestedCamera.ZoomTransform.localPosition = new Vector3(0, 0, target.Zoom);

        });

        var sequence = DOTween.Sequence();
        sequence.Append(fadeOut).Append(waitTween).Append(fadeIn);
        sequence.SetDelay(options.Delay);
        return sequence;
    }
}
