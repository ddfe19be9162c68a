using System;

namespace DRATEREX.IAP.Overlay.Data
{
    /// <summary>
    /// A backend colour, each channel 0 to 255, always opaque.
    /// </summary>
    [Serializable]
    public struct Color
    {
        public int r;
        public int g;
        public int b;
    }
}
