/*
 * Starter view with a shop button and an exclamation point display.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IStarterUI : IUIView
	{
		IUIButton ShopButton
		{
			get;
		}

		void DisplayExclamationPoint();

		void HideExclamationPoint();
	}
}
