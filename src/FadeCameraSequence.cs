/*
 * Builds a DOTween sequence that fades a camera mask to opaque, moves a nested camera rig to a
 * target while the view is hidden, holds, then fades back to clear. The quarter, half, quarter
 * split of options.Duration makes the total equal the duration, and the whole sequence starts
 * after options.Delay.
 */
using AlphaECS;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Camera Sequence/Fade Camera Sequence")]
public class FadeCameraSequence : CameraSequence
{

	public override Sequence GetSequence(ISystem system, Sequence sequencer, IEntity sequenceTarget, IEntity sequenceData, SequenceOptions options)
	{
		// If a required component is missing on either entity, it logs a warning and returns null.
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

		var fade = sequenceTarget.GetComponent<CameraVFXComponent>();
		var nestedCamera = sequenceTarget.GetComponent<NestedCamera>();
		var cameraTarget = sequenceData.GetComponent<CameraTarget>();

		// For example, a Duration of 2 gives 0.5 s to opaque, a 1 s hold and 0.5 s to clear.
		var fadeToOpaque = fade.CameraMask.DOFade(1f, options.Duration * 0.25f);



		var start = options.Duration * 0.5f;
		var time = start;
		// Tweens a throwaway local float to zero only to occupy the hold time.
		var waitTween = DOTween.To(() => time, x => time = x, 0f, start);


		var fadeToClear = fade.CameraMask.DOFade(0f, options.Duration * 0.25f);
		// The rig jumps only once the mask is fully opaque. The target's world rotation is set as
		// a local rotation, and the zoom becomes local z.
		fadeToOpaque.OnComplete(() =>
		{
			nestedCamera.TranslationTransform.position = cameraTarget.TargetTransform.position;
			nestedCamera.RotationTransform.localRotation = cameraTarget.TargetTransform.rotation;
			nestedCamera.ZoomTransform.localPosition = new Vector3(0f, 0f, cameraTarget.Zoom);
		});

		var s = DOTween.Sequence();
		s.Append(fadeToOpaque);
		s.Append(waitTween);
		s.Append(fadeToClear);
		s.SetDelay(options.Delay);
		return s;
	}
}
