/*
 * Fades the CanvasGroup from its current alpha to 0 over duration seconds in a coroutine, then
 * calls onComplete. The coroutine needs this object to be active.
 */
using System;
using System.Collections;
using UnityEngine;

namespace DRATEREX.Starter2.Core
{
    /// <summary>
    /// Fades the starter's background out through its CanvasGroup.
    /// </summary>
    public class DPStarterFader : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        public void FadeOut(float duration, Action onComplete)
        {
            StartCoroutine(FadeOutRoutine(duration, onComplete));
        }

        private IEnumerator FadeOutRoutine(float duration, Action onComplete)
        {
            float startAlpha = canvasGroup.alpha;
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                // For example, fading from 1 over 0.5 s gives an alpha of 0.5 at 0.25 s.
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, time / duration);
                yield return null;
            }

            // The loop stops below duration, so 0 is set exactly here. A duration of 0 or less
            // skips the loop entirely.
            canvasGroup.alpha = 0f;
            onComplete?.Invoke();
        }
    }
}
