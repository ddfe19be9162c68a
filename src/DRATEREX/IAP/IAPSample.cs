/*
 * Draws three on-screen buttons that drive the IAP module by hand. The first installs the sample
 * listener and launches the base utilities and modules. The other two show and hide the starter
 * UI. Start computes the button rectangles once, placing them left to right in one row and scaling
 * them from a 1920x1080 reference to the current screen.
 */
using System;
using DRATEREX.Base;
using DRATEREX.IAP.Overlay;
using UnityEngine;

namespace DRATEREX.IAP
{
    public class IAPSample : MonoBehaviour
    {
        private Rect _initializeRect;
        private Rect _showStarterRect;
        private Rect _hideStarterRect;

        private void OnGUI()
        {
            if (GUI.Button(_initializeRect, "Initialize IAP"))
            {
                global::DRATEREX.IAP.IAP.Listener = new IAPListenerSample();
                // The handler is subscribed before LaunchUtilitiesAndModules, so a completion
                // raised during that call is still seen. The handler then removes itself.
                DPBase.Instance.OnUtilitiesAndModulesLaunched += HandleOnUtilitiesAndModulesLaunched;
                DPBase.Instance.LaunchUtilitiesAndModules();
            }

            if (GUI.Button(_showStarterRect, "Show Starter"))
            {
                global::DRATEREX.IAP.IAP.ShowStarterUI();
            }

            if (GUI.Button(_hideStarterRect, "Hide Starter"))
            {
                global::DRATEREX.IAP.IAP.HideStarterUI();
            }
        }

        private void Start()
        {
            SetupRects();
        }

        private void SetupRects()
        {
            _initializeRect = GetButtonRect();
            _showStarterRect = GetButtonRect();
            _hideStarterRect = GetButtonRect();
        }

        private int _rectID = 0;
        private const int WIDTH = 1920;
        private const int HEIGHT = 1080;
        private const float BUTTON_WIDTH = 300;
        private const float BUTTON_HEIGHT = 250;
        private const float GAP = 10;

        /// <summary>
        /// Each call takes the next slot, with x = index * (width + GAP), and GAP is not scaled. At
        /// 960x540 the scale is 0.5, so buttons are 150x125 and the third one starts at 2 * 160 =
        /// 320.
        /// </summary>
        private Rect GetButtonRect()
        {
            float scaleWidth = Convert.ToSingle(Screen.width) / WIDTH;
            float scaleHeight = Convert.ToSingle(Screen.height) / HEIGHT;

            float width = BUTTON_WIDTH * scaleWidth;
            float height = BUTTON_HEIGHT * scaleHeight;
            float x = _rectID * (width + GAP);
            float y = 0;
            Rect rect = new Rect(x, y, width, height);

            _rectID++;

            return rect;
        }

        private void HandleOnUtilitiesAndModulesLaunched()
        {
            DPBase.Instance.OnUtilitiesAndModulesLaunched -= HandleOnUtilitiesAndModulesLaunched;
        }
    }
}
