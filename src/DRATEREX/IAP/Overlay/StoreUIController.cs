/*
 * Drives the overlay's two views from flow callbacks and player input. The views arrive through
 * DoUILoaded, so starter requests made before then are kept in _starterWanted, and ShowItems
 * stores the backend data in _data even with no views. Items can be drawn several times: from the
 * cache, after download, after store setup and after each purchase. Each draw empties both item
 * pools and refills them. Purchase results come back through the connector's events, and those
 * handlers turn interaction back on after Buy turned it off.
 */
using System;
using System.Collections.Generic;
using DRATEREX.Deploy.Platforms;
using DRATEREX.IAP.Base;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.UI;

namespace DRATEREX.IAP.Overlay
{
    /// <summary>
    /// The store overlay as the player meets it: the starter's shop button opens the store, which
    /// lists the backend's items. An item's buy button opens the parental gate; only a passed gate
    /// asks the store for the purchase, and only the store's success unlocks the item.
    /// </summary>
    public class StoreUIController : IFlowClient
    {
        /// <summary>
        /// The access ID logged when the store is opened from the starter's shop button.
        /// </summary>
        private const string StarterAccessID = "Starter";

        private readonly IPlatformProvider _provider;
        private readonly IIAPBaseConnector _connector;
        private IStarterUI _starterUI;
        private IStoreUI _storeUI;
        /// <summary>
        /// The last backend data drawn; HandlePurchaseSucceed redraws from it.
        /// </summary>
        private IAPBackendData _data;
        /// <summary>
        /// Holds the latest ShowStarterUI or HideStarterUI request, even one made before the views
        /// exist, so DoUILoaded can honour it.
        /// </summary>
        private bool _starterWanted;

        public StoreUIController(IPlatformProvider provider, IIAPBaseConnector connector, IDPBaseProxy dpBaseProxy)
        {
            _provider = provider;
            _connector = connector;
            DPBaseProxy = dpBaseProxy;
            _connector.OnPurchaseSucceed += HandlePurchaseSucceed;
            _connector.OnPurchaseFailed += HandlePurchaseFailed;
            // A failed restore goes through the purchase-failure path with no item ID. Because
            // Unknown has no case of its own, it shows the generic try-again message.
            _connector.OnRestoreFailed += () => HandlePurchaseFailed(null, IAPBasePurchaseError.Unknown);
        }

        public IDPBaseProxy DPBaseProxy { get; private set; }

        public void DoUILoaded(IAPViews views)
        {
            _starterUI = views.StarterUI;
            _storeUI = views.StoreUI;
            // Views and buttons are initialized before their Click handlers are set and before
            // anything is shown or hidden.
            _starterUI.Initialize();
            _storeUI.Initialize();
            _starterUI.ShopButton.Initialize();
            _storeUI.CloseButton.Initialize();
            _storeUI.RestoreButton.Initialize();
            _starterUI.ShopButton.Click = () => ShowStoreUI(StarterAccessID);
            _storeUI.CloseButton.Click = HideStoreUI;
            // The restore button calls the connector directly, and the connector ignores the call
            // until setup has succeeded.
            _storeUI.RestoreButton.Click = _connector.Restore;
            // On any platform other than iOS, the restore button is hidden.
            if (!(_provider.Platform is IOS))
            {
                _storeUI.HideRestoreButton();
            }

            // The store starts hidden with its loading animation running, so opening it before any
            // data arrives shows loading instead of an empty grid.
            _storeUI.Hide();
            _storeUI.ShowLoadingAnimation();
            // A starter request made before the views existed is applied now, still subject to
            // ShowStarterUI's screen check.
            if (_starterWanted)
            {
                ShowStarterUI();
            }
            else
            {
                _starterUI.Hide();
            }
        }

        public void DoModuleInitialized(ABTesting currentABTesting = ABTesting.None)
        {
            DPBaseProxy.SetABTesting(currentABTesting);
            DPBaseProxy.DoModuleInitialized();
        }

        public void DoCachedBackendDataLoaded(IAPBackendData data)
        {
            ShowItems(data);
        }

        public void DoCannotConnectBackendServer()
        {
            // There is nothing to update before DoUILoaded has supplied the views.
            if (_storeUI != null)
            {
                _storeUI.HideLoadingAnimation();
                _storeUI.ShowNoInternetIndicator();
            }
        }

        public void DoBackendDataDownloaded(IAPBackendData data)
        {
            ShowItems(data);
        }

        /// <summary>
        /// The items are shown again, now with what the store holds as bought.
        /// </summary>
        public void DoIAPBaseSetupSucceeded(IAPBackendData data)
        {
            ShowItems(data);
            // The listener hears about setup only after the items are redrawn with their bought
            // state.
            IAP.Listener?.DoSetupCompleted();
        }

        public void DoIAPBaseSetupFailed(InitializeIAPBaseError error)
        {
            // A failed setup is only logged here: no popup is shown, and any items already drawn
            // stay as they were.
            _provider.Logger.Log("IAP setup failed: " + error);
        }

        public void ShowStarterUI()
        {
            _starterWanted = true;
            // The request is kept even when it can't be met now. The starter appears only when the
            // views exist and the screen is not covered.
            if (_starterUI != null && !_provider.ScreenInfo.IsScreenCovered())
            {
                _starterUI.Show();
            }
        }

        public void HideStarterUI()
        {
            _starterWanted = false;
            // Clearing the request first keeps DoUILoaded from showing a starter that was hidden
            // before the views loaded.
            _starterUI?.Hide();
        }

        /// <summary>
        /// accessID tells the analytics where the store was opened from.
        /// </summary>
        public void ShowStoreUI(string accessID)
        {
            // Opening is refused before the views load, while the store is already open (so the
            // enter event is not logged twice), or while DPBase reports the screen busy.
            if (_storeUI == null || _storeUI.OnScreen || DPBaseProxy.IsScreenBusy())
            {
                return;
            }

            _provider.AnalyticEventLogger.LogEvent(AnalyticEvents.EnterEvent, new Dictionary<string, string> { { AnalyticEvents.AccessIDParam, accessID } });
            _storeUI.Show();
            // Interaction is turned on at every open, because a Buy may have left it off when the
            // store was closed.
            _storeUI.EnableInteraction();
            // Tells DPBase the overlay holds the screen; HideStoreUI clears the flag.
            DPBaseProxy.SetModuleOnScreen(true);
            IAP.Listener?.DoToggleStoreUI(true);
        }

        private void HideStoreUI()
        {
            // A parental gate opened by Buy is closed along with the store.
            _provider.ParentLocker.ForceClose();
            _storeUI.Hide();
            DPBaseProxy.SetModuleOnScreen(false);
            IAP.Listener?.DoToggleStoreUI(false);
        }

        private void ShowItems(IAPBackendData data)
        {
            // The data is stored even without views, so later redraws have something to draw from.
            _data = data;
            if (_storeUI == null)
            {
                return;
            }

            _storeUI.HideLoadingAnimation();
            _storeUI.HideNoInternetIndicator();
            _storeUI.BackgroundColor = data.backgroundColor;
            // Every item goes back to its pool before the list is rebuilt, so a redraw reuses the
            // same UI items instead of adding more.
            _storeUI.UISmallItemsPool.RecycleAll();
            _storeUI.UILargeItemsPool.RecycleAll();
            foreach (IAPBackendItemData item in data.items)
            {
                ShowItem(item);
            }

            // The layout is updated once, after every item has been placed.
            _storeUI.UpdateLayout();
        }

        private void ShowItem(IAPBackendItemData item)
        {
            // Large items come from the large pool; any other size uses the small pool.
            IUIItem uiItem = (item.size == ItemSize.Large ? _storeUI.UILargeItemsPool : _storeUI.UISmallItemsPool).Get();
            uiItem.ID = item.id;
            uiItem.Placement = item.placement;
            // Texts are set through callbacks, so a label may be filled after Show. An empty text
            // is set at once, with no translation.
            Translate(item.title.text, text => uiItem.Title.LabelData = new LabelData { text = text, color = item.title.color });
            Translate(item.description.text, text => uiItem.Description.LabelData = new LabelData { text = text, color = item.description.color });
            Translate(item.buyButton.text, text => uiItem.BuyButton.ButtonData = new ButtonData { text = text, color = item.buyButton.color });
            Translate(item.sticker.text, text => uiItem.Sticker.StickerData = new StickerData { text = text, color = item.sticker.color, position = item.sticker.position });
            // The closure captures this backend item, so a reused UI item gets a fresh handler on
            // each redraw.
            uiItem.BuyButton.Click = () => Buy(item);
            // The bought state is read from the connector on every draw, which is why a successful
            // purchase redraws all items.
            uiItem.GreyedOut = _connector.HasPurchasedItem(item.id);
            // A null or empty URL means the item has no video, so no video button is shown or
            // wired.
            if (!string.IsNullOrEmpty(item.videoURL))
            {
                uiItem.ShowVideoButton();
                uiItem.VideoButton.Click = () => _storeUI.PlayVideo(item.videoURL);
            }

            LoadImage(uiItem.Image, item.imageURL);
            uiItem.Show();
        }

        private void Translate(string englishText, Action<string> onTranslated)
        {
            // Null or empty text skips the translator and is passed on unchanged. For a sticker,
            // this keeps the empty text that means no sticker.
            if (string.IsNullOrEmpty(englishText))
            {
                onTranslated(englishText);
                return;
            }

            _provider.Translator.GetLocalizedText(englishText).Then(onTranslated);
        }

        private void LoadImage(IUIImage image, string imageURL)
        {
            ISpriteLoader loader = _provider.SpriteLoader;
            // A reused UI item may still hold the previous item's sprite, so that sprite is
            // unloaded before the new URL is set.
            if (image.ImageContent != null)
            {
                loader.Unload(image.ImageContent);
                image.ImageContent = null;
            }

            // The URL is set even when empty, replacing the image's previous URL.
            image.ImageURL = imageURL;
            if (string.IsNullOrEmpty(imageURL))
            {
                return;
            }

            image.InformLoadStarted();
            // The end of loading is reported on failure too, so every started load also ends.
            Action<Exception> onFailed = error => image.InformLoadEnded();
            Action fromDisk = () => loader.LoadSpriteFromDisk(imageURL).Then(imageData =>
            {
                image.ImageContent = imageData.Content;
                image.InformLoadEnded();
            }, onFailed);
            // A cached image is read straight from disk. Otherwise the web load runs first, and
            // the sprite is then read from disk in both cases.
            if (loader.IsCached(imageURL))
            {
                fromDisk();
            }
            else
            {
                loader.LoadSpriteFromWeb(imageURL).Then(fromDisk, onFailed);
            }
        }

        private void Buy(IAPBackendItemData item)
        {
            string tapEvent = item.size == ItemSize.Large ? AnalyticEvents.BigBuyTapEvent : AnalyticEvents.SmallBuyTapEvent;
            _provider.AnalyticEventLogger.LogEvent(tapEvent, new Dictionary<string, string> { { AnalyticEvents.ProductIDParam, item.id } });
            // Interaction stays off through the parental gate and the store's answer. The
            // unpassed-gate branch or one of the result handlers turns it back on.
            _storeUI.DisableInteraction();
            _provider.ParentLocker.OpenUnlockable(passed =>
            {
                // When the gate is not passed, interaction is turned back on, no purchase is
                // attempted and nothing is logged.
                if (!passed)
                {
                    _storeUI.EnableInteraction();
                    return;
                }

                IAPBasePurchaseError error = _connector.PurchaseItem(item.id);
                // An error returned at once, such as StoreNotSetup before setup, goes to the same
                // handler as a failure the store reports later. Success arrives later through
                // OnPurchaseSucceed.
                if (error != IAPBasePurchaseError.None)
                {
                    HandlePurchaseFailed(item.id, error);
                }
            });
        }

        private void HandlePurchaseSucceed(string itemID)
        {
            _storeUI.EnableInteraction();
            LogPurchaseResult(itemID, AnalyticEvents.SuccessValue);
            IAP.Listener?.DoItemBought(itemID);
            // Redrawn from the last data, so the bought item is now greyed out.
            ShowItems(_data);
        }

        /// <summary>
        /// A failed restore comes here with no item ID.
        /// </summary>
        private void HandlePurchaseFailed(string itemID, IAPBasePurchaseError error)
        {
            _storeUI.EnableInteraction();
            // A null ID comes from a failed restore, which has no product to log.
            if (itemID != null)
            {
                LogPurchaseResult(itemID, AnalyticEvents.FailValue);
            }

            int popupID;
            string message = ErrorMessages.GetEnglishMessage(error, out popupID);
            // The popup ID is "Purch_" followed by the error's integer value, as returned by
            // GetEnglishMessage.
            Popup.Display(message, "Purch_" + popupID);
        }

        private void LogPurchaseResult(string itemID, string status)
        {
            // The same result is logged twice, to two analytics calls with different event and
            // parameter keys.
            _provider.AnalyticEventLogger.LogEvent(AnalyticEvents.PurchaseResultEvent, new Dictionary<string, string>
            {
                { AnalyticEvents.ProductIDParam, itemID },
                { AnalyticEvents.PurchaseStatusParam, status }
            });
            _provider.AnalyticEventLogger.LogEventLocalytics(AnalyticEvents.LocalyticsPurchaseStatus, new Dictionary<string, string>
            {
                { AnalyticEvents.LocalyticsItemId, itemID },
                { AnalyticEvents.LocalyticsStatus, status }
            });
        }
    }
}
