/*
 * Asset holding the default interstitial configuration, loaded by name when no cached copy exists.
 */
using UnityEngine;

namespace DRATEREX.Interstitial
{
    [CreateAssetMenu(menuName = "DPInterstiial/InterstitialsDefaultDataConfig")]
    public class DPInterstitialDefaultConfig : ScriptableObject
    {
        public DPInterstitialData interstitialsDefaultData;
    }
}
