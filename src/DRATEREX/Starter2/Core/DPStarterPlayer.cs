using System;
using System.Collections;
using UnityEngine;

namespace DRATEREX.Starter2.Core
{
    /// <summary>
    /// Plays the starter's intro: its object is shown for the intro's duration, then OnComplete is
    /// raised.
    /// </summary>
    public class DPStarterPlayer : MonoBehaviour
    {
        [SerializeField]
        private float duration = 2f;

        public event Action OnComplete;

        public void Initialize()
        {
            gameObject.SetActive(false);
        }

        public void Play()
        {
            gameObject.SetActive(true);
            StartCoroutine(PlayRoutine());
        }

        private IEnumerator PlayRoutine()
        {
            yield return new WaitForSeconds(duration);
            OnComplete?.Invoke();
        }
    }
}
