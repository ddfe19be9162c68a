/*
 * Callbacks for unlock failure or success.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IIAPLockListener
	{
		void DoOnUnlockingFailed();

		void DoOnUnlockingSucceeded();
	}
}
