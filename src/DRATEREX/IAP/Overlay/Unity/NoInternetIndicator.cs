using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Marks what the store shows while it can't reach the backend; UnityStoreUI switches it.
    /// </summary>
    public class NoInternetIndicator : MonoBehaviour
    {
    }
}
