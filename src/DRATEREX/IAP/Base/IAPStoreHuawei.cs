namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// The Huawei AppGallery. It restores purchases by itself at setup, so a
    /// restore by hand is not offered.
    /// </summary>
    public class IAPStoreHuawei : IAPStore
    {
    }
}
