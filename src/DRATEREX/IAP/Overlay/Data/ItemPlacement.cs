using System;

namespace DRATEREX.IAP.Overlay.Data
{
    /// <summary>
    /// An item's cell in the store's grid; column 0, row 0 is the top left.
    /// </summary>
    [Serializable]
    public struct ItemPlacement
    {
        public int column;
        public int row;
    }
}
