/*
 * Callbacks for setup completion, store UI toggling and a bought item's id.
 */
namespace DRATEREX.IAP
{
	public interface IIAPListener
	{
		void DoSetupCompleted();

		void DoToggleStoreUI(bool isOpen);

		void DoItemBought(string id);
	}
}
