/*
 * Unity view of the IAP store, drawn by its own camera, with item slots split into a large pool
 * and a small pool. Initialize must run first: it records the camera depth, finds the close,
 * restore and no-internet children, and builds the pools that SetupScrollView reads. Show raises
 * the camera depth so the store draws on top, and Hide restores the saved depth. Show and
 * UpdateLayout size the scroll content from the in-use item that lies farthest along the scroll
 * axis, then initialise the ScrollView one frame later. Escape, which Unity reports for the
 * Android back button, triggers the close button.
 */
using System.Collections;
using System.Collections.Generic;
using DRATEREX.IAP.Overlay;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class UnityStoreUI : MonoBehaviour, IUIView, IStoreUI
    {
        [SerializeField]
        private GameObject _scrollingCanvas;
        [SerializeField]
        private GraphicRaycaster _menuBarGraphicRaycaster;
        [SerializeField]
        private GraphicRaycaster _scrollingViewGraphicRaycaster;
        [SerializeField]
        private List<Image> _backgroundImages;
        [SerializeField]
        private Camera _camera;
        /// <summary>
        /// Saved in Initialize and written back by Hide, which undoes the depth of 95 set in Show.
        /// </summary>
        private float _originalCameraDepth;

        [SerializeField]
        private ScrollView _scrollView;
        [SerializeField]
        private RectTransform _scrollContentRect;
        [SerializeField]
        private LoadingCircle _loadingAnimation;

        private StoreUIController _controller;

        public bool OnScreen { get { return gameObject.activeInHierarchy; } }

        [SerializeField]
        private UIItemInstantiator _smallItemInstantiator;
        [SerializeField]
        private UIItemInstantiator _largeItemInstantiator;

        public IUIButton CloseButton { get; private set; }
        public IUIButton RestoreButton { get; private set; }
        public UIItemPool UILargeItemsPool { get; private set; }
        public UIItemPool UISmallItemsPool { get; private set; }

        private NoInternetIndicator _noInternetIndicator;

        /// <summary>
        /// Resizes the content and reinitialises the scroll view without resetting the scroll
        /// position.
        /// </summary>
        public void UpdateLayout()
        {
            SetupScrollView(false);
        }

        public Data.Color BackgroundColor
        {
            set
            {
                UnityEngine.Color colorUnity = ColorConvertor.Convert(value);

                int imagesCount = _backgroundImages.Count;
                // Counts down from the last image, giving every listed image the same converted
                // colour.
                while (imagesCount-- > 0)
                {
                    _backgroundImages[imagesCount].color = colorUnity;
                }
            }
        }

        public void Initialize()
        {
            _originalCameraDepth = _camera.depth;
            // CloseButton is searched only among active children. The restore button and the
            // no-internet indicator are found even while inactive.
            CloseButton = GetComponentInChildren<CloseButton>();
            RestoreButton = GetComponentInChildren<RestoreButton>(true);
            _noInternetIndicator = GetComponentInChildren<NoInternetIndicator>(true);
            SetUpItemPools();
        }

        public void EnableInteraction()
        {
            // Toggling the two raycasters turns pointer input on or off for the menu bar and the
            // scrolling view while both stay visible.
            _menuBarGraphicRaycaster.enabled = true;
            _scrollingViewGraphicRaycaster.enabled = true;
        }

        public void DisableInteraction()
        {
            _menuBarGraphicRaycaster.enabled = false;
            _scrollingViewGraphicRaycaster.enabled = false;
        }

        private void SetUpItemPools()
        {
            // Inactive items are included, so every pre-placed slot gets pooled. Each item is
            // initialised here, and anything not marked Large goes to the small pool.
            IUIItem[] itemsInChildren = _scrollingCanvas.GetComponentsInChildren<IUIItem>(true);
            List<IUIItem> smallItems = new List<IUIItem>();
            List<IUIItem> largeItems = new List<IUIItem>();
            foreach (IUIItem itemInChildren in itemsInChildren)
            {
                itemInChildren.Initialize();
                if (itemInChildren.ItemSize == ItemSize.Large)
                {
                    largeItems.Add(itemInChildren);
                }
                else
                {
                    smallItems.Add(itemInChildren);
                }
            }

            UILargeItemsPool = new UIItemPool(largeItems.ToArray(), _largeItemInstantiator);
            UISmallItemsPool = new UIItemPool(smallItems.ToArray(), _smallItemInstantiator);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            _scrollingCanvas.SetActive(true);
            // Layout is forced after activation so that the rect transforms are current before the
            // content is sized.
            Canvas.ForceUpdateCanvases();
            SetupScrollView(true);

            // With depth 95 this camera renders after cameras of lower depth, so the store appears
            // over them.
            _camera.depth = 95;
        }

        private void SetupScrollView(bool resetPosition = false)
        {
            float smallItemsExtremePosition;
            float largeItemsExtremePosition;
            // Each pool reports its in-use items. The farther of the two extremes wins, and a tie
            // goes to the small item.
            IUIItem smallItemExtremePosition = GetExtremePositionObject(UISmallItemsPool.InUse(), out smallItemsExtremePosition);
            IUIItem largeItemExtremePosition = GetExtremePositionObject(UILargeItemsPool.InUse(), out largeItemsExtremePosition);

            IUIItem largestExtremeObject;
            float extremeDistance;
            if (smallItemsExtremePosition < largeItemsExtremePosition)
            {
                extremeDistance = largeItemsExtremePosition;
                largestExtremeObject = largeItemExtremePosition;
            }
            else
            {
                extremeDistance = smallItemsExtremePosition;
                largestExtremeObject = smallItemExtremePosition;
            }

            // This is null when neither pool has an item past the origin, and the content size is
            // then left unchanged.
            MonoBehaviour extremeObjectMono = largestExtremeObject as MonoBehaviour;

            //? Overall Content Size
            if (extremeObjectMono != null)
            {
                if (UnityIAPUIHelper.IsLandscape())
                {
                    // Landscape scrolls horizontally, so width = extreme item width + its x +
                    // horizontal gap. For example, an item 200 wide at x 600 with a gap of 20
                    // gives 820.
                    _scrollContentRect.sizeDelta = new Vector2(
                        extremeObjectMono.GetComponent<RectTransform>().sizeDelta.x + extremeDistance + UnityIAPUIHelper.GapBetweenItems.x,
                        _scrollContentRect.sizeDelta.y);

                }
                else
                {
                    // Portrait scrolls vertically, so height = extreme depth + scale * (item
                    // height + vertical gap). For example, a depth of 900, scale 0.5, height 300
                    // and gap 20 gives 900 + 160 = 1060.
                    _scrollContentRect.sizeDelta = new Vector2(
                        _scrollContentRect.sizeDelta.x,
                        extremeDistance + UnityIAPUIHelper.SmallItemScalePortrait *
                        (extremeObjectMono.GetComponent<RectTransform>().sizeDelta.y + UnityIAPUIHelper.GapBetweenItems.y));
                }
            }

            //? Set up Scroll View (after one frame so that rect transforms are up to date)
            if (gameObject.activeInHierarchy)
            {
                // A coroutine can't be started on an inactive object, so when the view is hidden
                // only the content size is updated.
                StartCoroutine(InitializeScrollViewNextFrame(resetPosition));
            }
        }

        private IEnumerator InitializeScrollViewNextFrame(bool resetPosition)
        {
            yield return null;
            _scrollView.Initialize(resetPosition);
        }

        /// <summary>
        /// Finds the item with the largest position along the scroll axis: x in landscape, negated
        /// y in portrait, since lower items have more negative anchored y. The search starts from
        /// 0, so items at or before the origin are never picked, and with none past it the result
        /// is null with a position of 0.
        /// </summary>
        private IUIItem GetExtremePositionObject(IEnumerable<IUIItem> items, out float extremePosition)
        {
            extremePosition = 0f;
            IUIItem extremeObject = null;

            foreach (IUIItem itemObject in items)
            {
                float position;

                if (UnityIAPUIHelper.IsLandscape())
                {
                    position = (itemObject as MonoBehaviour).GetComponent<RectTransform>().anchoredPosition.x;
                }
                else
                {
                    position = -(itemObject as MonoBehaviour).GetComponent<RectTransform>().anchoredPosition.y;
                }

                if (position > extremePosition)
                {
                    extremePosition = position;
                    extremeObject = itemObject;
                }
            }

            return extremeObject;
        }

        public void Hide()
        {
            // The scroll view is deactivated first, then both objects are switched off and the
            // saved camera depth comes back.
            _scrollView.Deactivate();
            gameObject.SetActive(false);
            _scrollingCanvas.SetActive(false);
            _camera.depth = _originalCameraDepth;
        }

        public void ShowNoInternetIndicator()
        {
            _noInternetIndicator.gameObject.SetActive(true);
        }

        public void HideNoInternetIndicator()
        {
            _noInternetIndicator.gameObject.SetActive(false);
        }

        public void ShowLoadingAnimation()
        {
            _loadingAnimation.Play();
        }

        public void HideLoadingAnimation()
        {
            _loadingAnimation.Stop();
        }

        public void HideRestoreButton()
        {
            ((MonoBehaviour)RestoreButton).gameObject.SetActive(false);
        }

        public void PlayVideo(string videoURL)
        {
            // Hands the URL to the platform's default handler instead of playing it inside the
            // store.
            Application.OpenURL(videoURL);
        }

        private void Update()
        {
            HandleAndroidBackButton();
        }

        /// <summary>
        /// Runs every frame from Update, sending Escape through the close button's Click so it
        /// follows the same close path as a tap.
        /// </summary>
        private void HandleAndroidBackButton()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CloseButton.Click.Invoke();
            }
        }
    }
}
