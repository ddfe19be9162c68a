using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Shows the overlay's message with its button as a line of the log, which is the only screen
    /// the player has.
    /// </summary>
    public class PopupDisplayer : IPopupDisplayer
    {
        public void Display(string message, string buttonText)
        {
            Debug.Log("[IAP] " + message + " [" + buttonText + "]");
        }
    }
}
