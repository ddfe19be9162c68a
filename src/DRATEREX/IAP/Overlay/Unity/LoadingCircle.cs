using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// The store's loading animation, shown while it plays.
    /// </summary>
    public class LoadingCircle : MonoBehaviour
    {
        public void Play()
        {
            gameObject.SetActive(true);
        }

        public void Stop()
        {
            gameObject.SetActive(false);
        }
    }
}
