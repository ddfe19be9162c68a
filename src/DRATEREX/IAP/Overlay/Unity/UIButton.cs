/*
 * Links a Unity Button to the Click action and shows a ButtonData's text and colour on whichever
 * of the text and background are assigned. Initialize must run once before a click can reach
 * Click.
 */
using System;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// A button whose click runs Click. Its text and background are optional.
    /// </summary>
    public class UIButton : UIElement, IUIButton
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Text _text;
        [SerializeField]
        private Image _background;

        private ButtonData _buttonData;

        public Action Click { get; set; }

        public ButtonData ButtonData
        {
            get { return _buttonData; }
            set
            {
                _buttonData = value;
                if (_text != null)
                {
                    _text.text = value.text;
                }

                if (_background != null)
                {
                    _background.color = ColorConvertor.Convert(value.color);
                }
            }
        }

        public bool Interactable
        {
            set { _button.interactable = value; }
        }

        public override void Initialize()
        {
            // The listener reads Click at click time, so Click can be set or replaced later. While
            // Click is null, a click does nothing.
            _button.onClick.AddListener(() => Click?.Invoke());
        }
    }
}
