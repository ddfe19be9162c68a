/*
 * Writes each IAP listener event to the Unity log: setup completion, the store UI opening or
 * closing, and the ID of a bought item.
 */
using UnityEngine;

namespace DRATEREX.IAP
{
    public class IAPListenerSample : IIAPListener
    {
        public void DoSetupCompleted()
        {
            Debug.Log("Setup completed");
        }

        public void DoToggleStoreUI(bool isOpen)
        {
            Debug.Log("Store Toggler : " + isOpen);
        }

        public void DoItemBought(string ID)
        {
            Debug.Log("Item Bought : " + ID);
        }
    }
}
