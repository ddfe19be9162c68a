/*
 * Store item element with an id, size, labels, buttons, image, sticker, write-only placement and a
 * greyed-out flag. Recycle and ShowVideoButton act on it.
 */
using DRATEREX.IAP.Overlay.Data;

namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUIItem : IUIElement
	{
		string ID
		{
			get;
			set;
		}

		ItemSize ItemSize
		{
			get;
		}

		IUILabel Title
		{
			get;
		}

		IUILabel Description
		{
			get;
		}

		IUIButton BuyButton
		{
			get;
		}

		IUIButton VideoButton
		{
			get;
		}

		IUIImage Image
		{
			get;
		}

		IUISticker Sticker
		{
			get;
		}

		ItemPlacement Placement
		{
			set;
		}

		bool GreyedOut
		{
			get;
			set;
		}

		void Recycle();

		void ShowVideoButton();
	}
}
