/*
 * Shows a message popup with one button's text.
 */
namespace DRATEREX.IAP.Overlay
{
	public interface IPopupDisplayer
	{
		void Display(string message, string buttonText);
	}
}
