/*
 * Debug tool that steps through every purchase-error and initialization-error value, showing each
 * error's English message in a popup, and also offers a fixed internet-connection popup. Awake
 * caches the enum values and sets up Popup with the Unity displayer and translator, so the popups
 * go through localization. Each button press shows one message and advances its own index.
 */
using System;
using DRATEREX.IAP.Base;
using UnityEngine;

namespace DRATEREX.IAP
{
    public class PopupLocalizationTester : MonoBehaviour
    {
        private IAPBasePurchaseError[] _iapBasePurchaseErrors;
        private int _currentPurchaseError;

        private InitializeIAPBaseError[] _initializeIAPBaseError;
        private int _currentIntializationError;

        private void Awake()
        {
            _iapBasePurchaseErrors = (IAPBasePurchaseError[])Enum.GetValues(typeof(IAPBasePurchaseError));
            _initializeIAPBaseError = (InitializeIAPBaseError[])Enum.GetValues(typeof(InitializeIAPBaseError));
            Overlay.Popup.SetUp(new global::DRATEREX.IAP.Overlay.Unity.PopupDisplayer(),
                                new global::DRATEREX.IAP.Overlay.Unity.UnityTranslator());
        }

        private void OnGUI()
        {
            if (GUI.Button(new Rect(0, 0, 400, 100), "Next Purchase Error"))
            {
                int popupID;
                string message = Overlay.ErrorMessages.GetEnglishMessage(_iapBasePurchaseErrors[_currentPurchaseError], out popupID);
                // The popup ID is prefixed so IDs from the two enums stay distinct: ID 3 becomes
                // Purch_3 here and Init_3 below.
                Overlay.Popup.Display(message, "Purch_" + popupID);
                _currentPurchaseError++;

                // Wraps the index back to 0 after the last value, so repeated presses loop through
                // the enum.
                if (_currentPurchaseError == _iapBasePurchaseErrors.Length)
                {
                    _currentPurchaseError = 0;
                }
            }

            if (GUI.Button(new Rect(400, 0, 400, 100), "Next Initialization Error"))
            {
                int popupID;
                string message = Overlay.ErrorMessages.GetEnglishMessage(_initializeIAPBaseError[_currentIntializationError], out popupID);
                Overlay.Popup.Display(message, "Init_" + popupID);
                _currentIntializationError++;

                // Same wrap as above, kept on a separate index for initialization errors.
                if (_currentIntializationError == _initializeIAPBaseError.Length)
                {
                    _currentIntializationError = 0;
                }
            }

            if (GUI.Button(new Rect(800, 0, 400, 100), "Internet Connexion Error"))
            {
                // This popup is shown with a null ID.
                Overlay.Popup.Display("We had an issue connecting to the internet, please check your connection and try again.", null);
            }
        }
    }
}
