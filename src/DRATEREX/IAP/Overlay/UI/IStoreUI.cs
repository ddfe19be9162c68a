/*
 * Store view adding on-screen state, close and restore buttons, pools for large and small items,
 * layout update, background color, and indicators for no internet, loading and video.
 */
using DRATEREX.IAP.Overlay.Data;

namespace DRATEREX.IAP.Overlay.UI
{
	public interface IStoreUI : IUIView
	{
		bool OnScreen
		{
			get;
		}

		IUIButton CloseButton
		{
			get;
		}

		IUIButton RestoreButton
		{
			get;
		}

		UIItemPool UILargeItemsPool
		{
			get;
		}

		UIItemPool UISmallItemsPool
		{
			get;
		}

		void UpdateLayout();

		Color BackgroundColor
		{
			set;
		}

		void ShowNoInternetIndicator();

		void HideNoInternetIndicator();

		void ShowLoadingAnimation();

		void HideLoadingAnimation();

		void HideRestoreButton();

		void PlayVideo(string videoURL);
	}
}
