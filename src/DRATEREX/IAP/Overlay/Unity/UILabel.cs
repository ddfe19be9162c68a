/*
 * Shows a LabelData on a Text. Setting LabelData copies its text and its converted colour straight
 * away.
 */
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class UILabel : UIElement, IUILabel
    {
        [SerializeField]
        private Text _text;

        private LabelData _labelData;

        public LabelData LabelData
        {
            get { return _labelData; }
            set
            {
                _labelData = value;
                _text.text = value.text;
                _text.color = ColorConvertor.Convert(value.color);
            }
        }
    }
}
