/*
 * Creates a new IUIItem.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUIItemInstantiator
	{
		IUIItem Instantiate();
	}
}
