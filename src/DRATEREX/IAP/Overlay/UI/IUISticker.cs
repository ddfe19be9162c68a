/*
 * Sticker element carrying StickerData.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUISticker : IUIElement
	{
		DRATEREX.IAP.Overlay.Data.StickerData StickerData
		{
			get;
			set;
		}
	}
}
