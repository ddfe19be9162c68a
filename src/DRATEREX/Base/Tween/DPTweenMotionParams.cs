/*
 * Bundles every setting for one tween: motion kind, space, transform kind, target vector,
 * duration, easing, finish callback, axis and magnitude.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DRATEREX.Base.Tween
{
	public struct DPTweenMotionParams
	{
		public DPTweenMotionType motionType;

		public DPTweenMotionSpace motionSpace;

		public DPTweenMotionTransformType transformType;

		public Vector3 targetVector;

		public float duration;

		public DPTweenEaseType easeType;

		public UnityAction onMotionFinished;

		public RectTransform.Axis axis;

		public float magnitude;
	}
}
