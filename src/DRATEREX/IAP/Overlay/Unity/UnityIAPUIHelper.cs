using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    public static class UnityIAPUIHelper
    {
        /// <summary>
        /// Space between neighbouring items, in canvas units.
        /// </summary>
        public static readonly Vector2 GapBetweenItems = new Vector2(20f, 20f);

        /// <summary>
        /// Small items are drawn at this scale in portrait, so two fit side by side.
        /// </summary>
        public const float SmallItemScalePortrait = 0.75f;

        public static bool IsLandscape()
        {
            return Screen.width > Screen.height;
        }
    }
}
