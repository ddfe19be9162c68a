using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Shows the overlay's messages in the log, as the player has no dialog box.
    /// </summary>
    public class PopupDisplayer : IPopupDisplayer
    {
        public void Display(string message, string buttonText)
        {
            Debug.Log("[IAP] " + message + " [" + buttonText + "]");
        }
    }
}
