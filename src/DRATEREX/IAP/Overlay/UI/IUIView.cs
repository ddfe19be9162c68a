/*
 * View lifecycle, plus enabling and disabling interaction.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUIView
	{
		void Show();

		void Hide();

		void Initialize();

		void EnableInteraction();

		void DisableInteraction();
	}
}
