/*
 * Holds an item's picture as a Sprite behind the untyped ImageContent, along with its source URL,
 * and shows the loading indicator between InformLoadStarted and InformLoadEnded.
 */
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// An item's picture; the loading indicator shows while it loads.
    /// </summary>
    public class UIImage : UIElement, IUIImage
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private GameObject _loadingIndicator;

        public string ImageURL { get; set; }

        public object ImageContent
        {
            get { return _image.sprite; }
            // Null clears the picture. Any value that is not a Sprite throws on this cast.
            set { _image.sprite = (Sprite)value; }
        }

        public void InformLoadStarted()
        {
            _loadingIndicator.SetActive(true);
        }

        public void InformLoadEnded()
        {
            _loadingIndicator.SetActive(false);
        }
    }
}
