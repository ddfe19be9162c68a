/*
 * Maps the overlay's 0–255 colour channels onto Unity's 0–1 Color, with alpha left at 1.
 */
using DRATEREX.IAP.Overlay.Data;

namespace DRATEREX.IAP.Overlay.Unity
{
    public static class ColorConvertor
    {
        public static UnityEngine.Color Convert(Color color)
        {
            return new UnityEngine.Color(color.r / 255f, color.g / 255f, color.b / 255f);
        }
    }
}
