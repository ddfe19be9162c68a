using System;
using System.Collections.Generic;
using AlphaECS.Unity;
using DPBackend;
using DPParentsLock;
using DRATEREX.IAP;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Overlay.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class ShopTests : IDisposable
{
    /// <summary>
    /// Built from the setup system's item prefix, so the backend entry, the ids the store owns and
    /// IAP.HasPurchasedItem all name the same product.
    /// </summary>
    const string BundleID = IAPSetupSystem.DPIAPItemIDPrefix + "recipe_bundle01";
    /// <summary>
    /// Every message Unity logs during one test, in arrival order.
    /// </summary>
    readonly List<string> log = new List<string>();
    DataProxy bundle;
    readonly List<DataProxy> bundleMembers = new List<DataProxy>();
    UIItem item;
    GameObject restoreButton;
    GameObject shopSign;

    public ShopTests()
    {
        // xUnit makes a new instance for each test and disposes it afterwards, so each test's log
        // holds only its own messages.
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
    }

    void OnLog(string message, string stackTrace, LogType type) => log.Add(message);

    // What a new user's game holds for the shop: the store's items on the maker's backend, the
    // build's platform setting, a locked bundle among the game's data, the IAP overlay scene and a
    // shop sign that opens the store. owned: what the store holds as owned before the game starts.
    void Compose(string platform, params string[] owned) => ComposeIn(StartTests.DataFolder(), platform, owned);

    void ComposeIn(string dataFolder, string platform, params string[] owned)
    {
        GameStart.Compose(dataFolder, container =>
        {
            // One non-consumable product titled "Recipes", served by the backend as UTF-8 JSON
            // under the key "iapData".
            var data = new IAPBackendData { version = IAPBackendData.CurrentVersion };
            data.items.Add(new IAPBackendItemData { id = BundleID, type = ItemType.NonConsumable, title = { text = "Recipes" } });
            BackendServer.Register("iapData", System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(data)));
            // A null platform registers no DPRuntimeSettings resource at all, which is the setup
            // the not-set-up test relies on.
            if (platform != null)
                EngineHost.RegisterResource("DPRuntimeSettings", new TextAsset("Platform=" + platform));
            // Ownership set here exists before the game's first frame, unlike SetOwned calls a
            // test makes after Compose returns.
            foreach (var id in owned)
                StoreService.SetOwned(id);

            Wire(GameStart.SystemOf<GameDataSystem>(), ("inventoryPath", "Inventory"));
            // The bundle starts locked, and its member list is bundleMembers, so members a test
            // adds before Compose belong to it.
            bundle = ScriptableObject.CreateInstance<DataProxy>();
            bundle.Id = Id.recipe_bundle01;
            bundle.HasUnlocked = new BoolReactiveProperty(false);
            bundle.DataProxies = bundleMembers;
            EngineHost.RegisterResource("CompositeDataProxies/recipe_bundle01", bundle);
            // The overlay is registered as a scene builder, so item and restoreButton are only
            // assigned once that scene is built.
            EngineHost.RegisterScene(UILoader.OverlayScenePath, Overlay);

            var shop = GameStart.SystemOf<EnableDisableShopSystem>();
            shop.SpongeButton = Part<StageToggle>(null);
            shop.ExitButton = Part<StageToggle>(null);
            shop.DecorationsPanel = Part<StageToggle>(null);
            var preference = ScriptableObject.CreateInstance<EnablerPreference>();
            preference.Enablables = new List<EnablableCommand> { new EnablableCommand(EnablableType.ShopPanel, AnimatorCommands.Enabling, Vector2.zero) };
            // The sign is inactive while its components are added, so their activation runs only
            // once the preference is set.
            shopSign = new GameObject("ShopSign");
            shopSign.SetActive(false);
            shopSign.AddComponent<EnablerComponent>().Preference = new EnablerPreferenceReactiveProperty(preference);
            shopSign.AddComponent<EntityBehaviour>();
            shopSign.SetActive(true);
        });
        // Returns after 30 frames, so every test starts from a game that has already run that
        // long.
        EngineHost.Run(30);
    }

    // The overlay scene: its storage wired to one starter view and one store view that holds one item.
    void Overlay()
    {
        var storage = new GameObject("IAPOverlay").AddComponent<UnityUIStorage>();
        var starter = Part<UnityStarterUI>(storage);
        // The starter view gets its own raycaster on its object, separate from the two the store
        // view gets below.
        Wire(starter, ("_shopButton", Button<UIButton>(starter)), ("_exclamationPoint", new GameObject()),
            ("_graphicRaycaster", starter.gameObject.AddComponent<GraphicRaycaster>()));
        var store = Part<UnityStoreUI>(storage);
        var scrolling = Part<GraphicRaycaster>(store);
        // Kept in a field, since tests read its active and greyed-out state and reach its buy
        // button through it.
        item = Part<UIItem>(scrolling);
        var image = Part<UIImage>(item);
        var sticker = Part<UISticker>(item);
        Wire(item, ("_title", Label(item)), ("_description", Label(item)), ("_buyButton", Button<UIButton>(item)),
            ("_videoButton", Button<UIButton>(item)),
            ("_image", Wire(image, ("_image", image.gameObject.AddComponent<Image>()), ("_loadingIndicator", new GameObject()))),
            ("_sticker", Wire(sticker, ("_text", sticker.gameObject.AddComponent<Text>()), ("_background", sticker.gameObject.AddComponent<Image>()))));
        Button<CloseButton>(store);
        restoreButton = Button<RestoreButton>(store).gameObject;
        Part<NoInternetIndicator>(store);
        var scrollView = Part<ScrollView>(store);
        var scrollRect = scrollView.gameObject.AddComponent<ScrollRect>();
        // Part gives every part a RectTransform, so the scrolling canvas's transform can serve as
        // the scroll content.
        scrollRect.content = scrolling.GetComponent<RectTransform>();
        Wire(scrollView, ("_scrollRect", scrollRect));
        Wire(store, ("_scrollingCanvas", scrolling.gameObject), ("_menuBarGraphicRaycaster", store.gameObject.AddComponent<GraphicRaycaster>()),
            ("_scrollingViewGraphicRaycaster", scrolling), ("_camera", store.gameObject.AddComponent<Camera>()),
            ("_scrollView", scrollView), ("_scrollContentRect", scrollRect.content), ("_loadingAnimation", Part<LoadingCircle>(store)));
        // The storage knows only the landscape views; no other orientation is wired.
        Wire(storage, ("_starterLandscape", starter), ("_storeLandscape", store));
    }

    static T Part<T>(Component parent) where T : Component
    {
        // A new GameObject named after T, carrying a RectTransform and T.
        var part = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(T)).GetComponent<T>();
        // A null parent leaves the part at the scene root; false keeps its local values instead of
        // its world position.
        part.transform.SetParent(parent?.transform, false);
        return part;
    }

    static T Button<T>(Component parent) where T : UIButton
    {
        var button = Part<T>(parent);
        // Wire's result is returned as T, so callers get the wired button back.
        return Wire(button, ("_button", button.gameObject.AddComponent<Button>()));
    }

    static UILabel Label(Component parent)
    {
        var label = Part<UILabel>(parent);
        return Wire(label, ("_text", label.gameObject.AddComponent<Text>()));
    }

    internal static void Click(GameObject target)
    {
        // Sends a pointer click to the target's handlers and then runs 5 frames, so the game
        // reacts before the caller asserts.
        Send(target, ExecuteEvents.pointerClickHandler);
        EngineHost.Run(5);
    }

    GameObject BuyButton => ((UIButton)item.BuyButton).gameObject;

    [Fact]
    public void BuyingAsANewUserEndsUnpaidAndLocked()
    {
        Compose("google");
        Click(shopSign);
        Assert.True(item.isActiveAndEnabled);

        // First attempt: the parental lock must appear, and refusing it must log no "[IAP]" line.
        Click(BuyButton);
        Assert.True(DPParentsLockManager.IsActiveAndVisible);
        DPParentsLockManager.Answer(false);
        Assert.DoesNotContain(log, line => line.StartsWith("[IAP]"));

        // Second attempt passes the lock; the test expects the declined-payment message, the
        // bundle still locked, no recorded purchase and a buyable item.
        Click(BuyButton);
        DPParentsLockManager.Answer(true);
        EngineHost.Run(5);
        Assert.Contains("[IAP] The payment was declined. [OK]", log);
        Assert.False(bundle.HasUnlocked.Value);
        Assert.False(IAP.HasPurchasedItem(BundleID));
        Assert.False(item.GreyedOut);
    }

    [Fact]
    public void AProductTheStoreHoldsAsOwnedIsShownBoughtAndUnlocks()
    {
        // Owned at start: greyed out and unlocked without any click.
        Compose("google", BundleID);
        Assert.True(item.GreyedOut);
        Assert.True(bundle.HasUnlocked.Value);

        // Bought elsewhere while the game runs: the store answers the purchase as a duplicate.
        Compose("google");
        StoreService.SetOwned(BundleID);
        Click(shopSign);
        Click(BuyButton);
        DPParentsLockManager.Answer(true);
        Assert.True(item.GreyedOut);
        Assert.True(bundle.HasUnlocked.Value);
    }

    [Fact]
    public void AnOwnedBundleWithAnUnassignedMemberSlotUnlocksItsPacks()
    {
        var recipes = ScriptableObject.CreateInstance<DataProxy>();
        recipes.HasUnlocked = new BoolReactiveProperty(false);
        // The bundle's member list holds one slot left unassigned in the inspector.
        bundleMembers.AddRange(new[] { recipes, null });
        // Expects the null slot to be passed over and the assigned member unlocked along with the
        // bundle.
        Compose("google", BundleID);
        Assert.True(bundle.HasUnlocked.Value);
        Assert.True(recipes.HasUnlocked.Value);
    }

    [Fact]
    public void AProductOwnedSinceTheLastSessionShowsBought()
    {
        var dataFolder = StartTests.DataFolder();
        // Two sessions share one data folder: the first owns nothing, and in the second the store
        // owns the bundle.
        ComposeIn(dataFolder, "google");
        ComposeIn(dataFolder, "google", BundleID);
        Assert.True(item.GreyedOut);
        Assert.True(bundle.HasUnlocked.Value);
    }

    [Fact]
    public void TheBackKeyClosesTheStoreBeforeItQuitsTheGame()
    {
        void PressBack()
        {
            // Escape is held for one step and released for one step, so each call is one complete
            // key press.
            EngineHost.SetKey(KeyCode.Escape, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.Escape, false);
            EngineHost.Step();
        }
        Compose("google");
        Click(shopSign);
        Assert.True(item.isActiveAndEnabled);

        // The first press closes the open store without quitting; only the second, with the store
        // closed, requests a quit.
        PressBack();
        Assert.False(item.isActiveAndEnabled);
        Assert.False(EngineHost.QuitRequested);
        PressBack();
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void ASignThatOpensTheFoodMenuAndTheFridgeShopOpensTheStore()
    {
        Compose("google");
        var preference = ScriptableObject.CreateInstance<EnablerPreference>();
        // This preference lists the food menu and the fridge shop but no ShopPanel entry.
        preference.Enablables = new List<EnablableCommand>
        {
            new EnablableCommand(EnablableType.FoodMenu, AnimatorCommands.Enabling, Vector2.zero),
            new EnablableCommand(EnablableType.FridgeShop, AnimatorCommands.Enabling, Vector2.zero)
        };
        var fridgeSign = Entity("FridgeSign", go => go.GetComponent<EnablerComponent>().Preference = new EnablerPreferenceReactiveProperty(preference),
            typeof(EnablerComponent));
        // The store stays hidden until the sign is clicked.
        Assert.False(item.isActiveAndEnabled);

        Click(fridgeSign);
        Assert.True(item.isActiveAndEnabled);
    }

    [Fact]
    public void WithNoPlatformSettingBuyingAnswersThatTheStoreIsNotSetUp()
    {
        // With no platform setting, the purchase must end in the not-available message and leave
        // the bundle locked.
        Compose(null);
        Click(shopSign);
        Click(BuyButton);
        DPParentsLockManager.Answer(true);
        Assert.Contains("[IAP] Purchases are not available right now. Please try again later. [OK]", log);
        Assert.False(bundle.HasUnlocked.Value);
    }

    [Fact]
    public void PurchasesAreRestoredOnlyWhereThePlatformAllows()
    {
        Compose("google");
        // On google the restore button is inactive as soon as the game starts.
        Assert.False(restoreButton.activeSelf);

        Compose("ios");
        // On ios the store owns the bundle only after startup, so restoring is what marks it
        // bought and unlocked.
        StoreService.SetOwned(BundleID);
        Click(shopSign);
        Click(restoreButton);
        Assert.True(item.GreyedOut);
        Assert.True(bundle.HasUnlocked.Value);
    }
}
