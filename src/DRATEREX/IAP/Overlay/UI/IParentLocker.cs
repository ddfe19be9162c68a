/*
 * Opens a lock that reports a bool result; ForceClose shuts it.
 */
using System;

namespace DRATEREX.IAP.Overlay.UI
{
	public interface IParentLocker
	{
		void OpenUnlockable(Action<bool> onAgeVerificationResult);

		void ForceClose();
	}
}
