/*
 * Runs the kitchen's fridge, inventory, drag, bin, food-menu and UI-panel systems through
 * GameStart.Compose and checks how they respond. Each test builds its scene objects in the Compose
 * callback, mostly inactive through Asleep, sets their fields, then calls Wake, so the components
 * start with those fields already in place. After that the test drives frames with EngineHost,
 * sends pointer events to objects, sets mouse and touch input or publishes events, and asserts on
 * the state that results. The lists from Published<T> are taken before the action under test and
 * collect the events of that type published after it. Shared helpers build the camera and its
 * targets, tray slots, foods, icon prefabs, and full fridge and drag-out scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The fridge, the inventory, dragging, the food menu and the UI panels, each run through the start with
// the entities a kitchen scene holds.
public class InventoryTests
{
    /// <summary>
    /// Makes a GameObject named after the tag that carries only a CameraTarget. Tests point the
    /// camera somewhere by setting CameraTarget.Value to one of these.
    /// </summary>
    static CameraTarget Target(CameraTargetTag type)
    {
        var target = new GameObject(type.ToString()).AddComponent<CameraTarget>();
        target.Type = type;
        return target;
    }

    // The main camera, looking at the given target in the given state, and the fridge's hum that the kitchen holds.
    static CameraComponent Camera(CameraTargetTag type, CameraState state = CameraState.Idle)
    {
        Set(GameStart.SystemOf<FridgeAudioSystem>(), "FridgeAudioPrefab", Prefab("FridgeHum"));
        // The camera is built inactive so its tag, target and state are already set when Wake
        // starts it. Tests then change CameraTarget and State to drive the systems that watch it.
        var camera = Asleep("Main Camera", typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent)).GetComponent<CameraComponent>();
        camera.tag = "MainCamera";
        camera.CameraTarget.Value = Target(type);
        camera.State.Value = state;
        return Wake<CameraComponent>(camera.gameObject);
    }

    // An inventory slot of the tray, with its icon holder and its "Amount" label.
    static InventoryComponent Slot(string name)
    {
        // The slot is kept inactive until its Amount label and Icons child are attached, so its
        // components find them when they start.
        var slot = Asleep(name, typeof(DragComponent), typeof(InventoryComponent), typeof(DragOutsideComponent), typeof(Animator), typeof(AnimationEvents));
        var amount = new GameObject("Amount", typeof(RectTransform));
        amount.transform.SetParent(slot.transform);
        // This Text is the only one under the slot, and AnInventorySorts... reads the group count
        // from it through GetComponentInChildren<Text>.
        new GameObject("Number", typeof(RectTransform), typeof(Text)).transform.SetParent(amount.transform);
        // IconParent is the Icons child. The fridge-tap test expects one icon per food held to
        // appear under it.
        var icons = slot.GetComponent<DragOutsideComponent>().IconParent = new GameObject("Icons").transform;
        icons.SetParent(slot.transform);
        return Wake<InventoryComponent>(slot);
    }

    // A food as the inventory takes it: whole, shown by its own transform, its mesh a corner cut off a cube of 0.05
    // (a volume of 0.05³ / 6 * 10⁶ = 21, above the 5 that the inventory keeps).
    static GameObject Food(GameObject food, FoodType type)
    {
        food.GetComponent<FoodTypeComponent>().Type = type;
        // The food's own transform is added to its ViewComponent, so the object itself is its
        // view.
        food.GetComponent<ViewComponent>().Transforms.Add(food.transform);
        food.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.right, Vector3.up, Vector3.forward }.Select(v => v * 0.05f).ToArray(), triangles = new[] { 0, 1, 2 } };
        return food;
    }

    /// <summary>
    /// The components each test food is made with. Food writes to the FoodTypeComponent,
    /// ViewComponent and MeshFilter, so an object given to Food needs at least those three.
    /// </summary>
    static readonly Type[] FoodParts = { typeof(MeshFilter), typeof(MeshRenderer), typeof(FoodTypeComponent), typeof(SliceComponent), typeof(FixedSliceableComponent), typeof(ShapeComponent), typeof(ViewComponent) };

    // The icons the inventory shows, one for each food type given.
    static void Icons(params FoodType[] types)
    {
        // Replaces the inventory UI system's UIPrefabs with one prefab per given type, each tagged
        // through its FoodTypeComponent. The fridge-tap test identifies the Tomato icon by that
        // tag.
        Set(GameStart.SystemOf<InventoryUISystem>(), "UIPrefabs", types.Select(type =>
        {
            var icon = Prefab(type + "Icon", typeof(FoodTypeComponent));
            icon.GetComponent<FoodTypeComponent>().Type = type;
            return icon;
        }).ToList());
    }

    [Fact]
    public void AClickedButtonPublishesItsID()
    {
        Button button = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The ButtonComponent supplies the ID the click event carries, and the ViewComponent
            // lists the button's own transform.
            button = Asleep("Accept", typeof(ButtonComponent), typeof(Button), typeof(ViewComponent)).GetComponent<Button>();
            button.GetComponent<ButtonComponent>().ID = ButtonID.Accept;
            button.GetComponent<ViewComponent>().Transforms.Add(button.transform);
            Wake<Button>(button.gameObject);
        });
        // Taken before the first frame so the list also catches the click that Send publishes.
        var clicks = Published<PointerClickEvent>();
        EngineHost.Step();
        // Exactly one PointerClickEvent must follow, carrying Accept as its ID and the button's
        // GameObject as Sender.
        Send(button.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.Equal(ButtonID.Accept, Assert.Single(clicks).ID);
        Assert.Same(button.gameObject, clicks[0].Sender);
    }

    [Fact]
    public void AConfirmingButtonDropsBackAfterFiveSeconds()
    {
        ConfirmableButtonComponent button = null;
        GameStart.Compose(StartTests.DataFolder(), _ => button = Wake<ConfirmableButtonComponent>(Asleep("Reset", typeof(ConfirmableButtonComponent), typeof(Animator))));
        var animator = button.GetComponent<Animator>();
        EngineHost.Step();
        button.IsConfirming.Value = true;
        // The animator flag follows IsConfirming within the same call, with no frame run in
        // between.
        Assert.True(animator.GetBool(AnimatorParameters.IsConfirming));
        // Counting 60 frames to the second, as the test's name implies, these 240 frames are 4 s
        // and still short of five. The next 60 frames reach 5 s, where confirming turns off and
        // the animator flag clears with it.
        EngineHost.Run(4 * 60);
        Assert.True(button.IsConfirming.Value);
        EngineHost.Run(60);
        Assert.False(button.IsConfirming.Value);
        Assert.False(animator.GetBool(AnimatorParameters.IsConfirming));
    }

    [Fact]
    public void AClickElsewhereHintsTheVisibleHintableButtonsButTheSelectedOne()
    {
        var buttons = new List<Animator>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // Needed so that EventSystem.current exists for the SetSelectedGameObject call after
            // the first frame.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            foreach (var name in new[] { "Next", "Back", "Hidden" })
            {
                var button = Asleep(name, typeof(HintableComponent), typeof(Button), typeof(Animator), typeof(ViewComponent));
                button.GetComponent<ViewComponent>().Transforms.Add(button.transform);
                buttons.Add(Wake<Animator>(button));
            }
            // Hidden is moved under an inactive parent, so it counts as not visible.
            buttons[2].transform.SetParent(new GameObject("Closed").transform);
            buttons[2].transform.parent.gameObject.SetActive(false);
        });
        EngineHost.Step();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(buttons[1].gameObject);
        // A press of mouse button 0 that hits none of the buttons is the click elsewhere. One
        // frame later, Next, which is visible and unselected, hints. Back stays quiet as the
        // selected button and Hidden as the inactive one.
        EngineHost.SetMouseButton(0, true);
        EngineHost.Step();
        Assert.Equal(new[] { true, false, false }, buttons.ConvertAll(b => b.GetBool(AnimatorParameters.IsHinting)));
    }

    [Fact]
    public void TurningOnAToggleOfAGroupTurnsTheOthersOff()
    {
        var toggles = new List<StageToggle>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            var group = new GameObject("Tabs").AddComponent<StageToggleGroup>();
            for (int i = 0; i < 3; i++)
            {
                var toggle = Asleep("Tab" + i, typeof(StageToggle)).GetComponent<StageToggle>();
                // All three toggles share one StageToggleGroup, assigned before they wake.
                toggle.group = group;
                toggles.Add(Wake<StageToggle>(toggle.gameObject));
            }
        });
        EngineHost.Step();
        // Tab0 is turned on, then Tab2, with no frame in between, so the group must turn Tab0 off
        // within the second assignment.
        toggles[0].IsOn = true;
        toggles[2].IsOn = true;
        Assert.Equal(new[] { false, false, true }, toggles.ConvertAll(t => t.IsOn));
    }

    [Fact]
    public void APopupsButtonFlipsItAndTurnsItsArrowAndItsParentClosingClosesIt()
    {
        UITween popup = null;
        StageToggle parent = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            parent = Wake<StageToggle>(Asleep("Panel", typeof(StageToggle)));
            // The parent is turned on before the popup wakes, so the popup starts out under an
            // open panel.
            parent.IsOn = true;
            popup = Asleep("Popup", typeof(UITween), typeof(StageToggle)).GetComponent<UITween>();
            popup.transform.SetParent(parent.transform);
            // The Open button is the click target, and Arrow is the transform whose z rotation the
            // test measures.
            popup.button = new GameObject("Open").AddComponent<Button>();
            popup.target = new GameObject("Arrow", typeof(RectTransform));
            Wake<UITween>(popup.gameObject);
        });
        var toggle = popup.GetComponent<StageToggle>();
        EngineHost.Step();
        // The click on Open turns the popup's StageToggle on immediately.
        Send(popup.button.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.True(toggle.IsOn);
        EngineHost.Run(40);
        // DeltaAngle folds the z angle into the range −180 to 180 and Abs treats 180 and −180
        // alike, so a half turn in either direction passes. Precision 1 compares the values
        // rounded to one decimal.
        Assert.Equal(180f, Mathf.Abs(Mathf.DeltaAngle(0, popup.target.transform.localEulerAngles.z)), 1);

        // Closing the parent closes the popup in the same call.
        parent.IsOn = false;
        Assert.False(toggle.IsOn);
    }

    [Fact]
    public void APanelShowsWhenTheCameraSettlesOnItsTargetAndHidesWhenItLeaves()
    {
        CanvasGroup panel = null;
        CameraComponent camera = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            panel = Asleep("FridgePanel", typeof(InteractivePanel), typeof(StageToggle), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            // The panel starts fully transparent.
            panel.alpha = 0;
            // The Fridge operation turns the panel on when the camera is idle on the fridge. The
            // Table operation turns it off while the camera transitions to the table.
            panel.GetComponent<InteractivePanel>().operations.Add(new InteractiveOperation { Name = CameraTargetTag.Fridge, state = CameraState.Idle, isOn = true });
            panel.GetComponent<InteractivePanel>().operations.Add(new InteractiveOperation { Name = CameraTargetTag.Table, state = CameraState.Transitioning, isOn = false });
            Wake<CanvasGroup>(panel.gameObject);
            camera = Camera(CameraTargetTag.Fridge, CameraState.Transitioning);
        });
        // The camera is still moving onto the fridge. The panel is checked only after the camera
        // settles and two more frames have run.
        EngineHost.Run(3);
        camera.State.Value = CameraState.Idle;
        EngineHost.Run(2);
        Assert.True(panel.GetComponent<StageToggle>().IsOn);
        // Two frames after the camera settles, the panel is fully shown, with alpha 1, and accepts
        // input.
        Assert.Equal(1f, panel.alpha);
        Assert.True(panel.interactable);

        camera.CameraTarget.Value = Target(CameraTargetTag.Table);
        camera.State.Value = CameraState.Transitioning;
        // Interactable drops in the same call that starts the move to the table. The object itself
        // turns inactive two frames later.
        Assert.False(panel.interactable);
        EngineHost.Run(2);
        Assert.False(panel.gameObject.activeSelf);
    }

    [Fact]
    public void TheOpenKitchenButtonLeavesTheCameraWhereItIsWhenItsTargetGoesWhileFoodIsStillOut()
    {
        OpenKitchenPanelComponent panel = null;
        CameraComponent camera = null;
        InventoryComponent slot = null;
        GameObject piece = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            GameStart.SystemOf<OpenKitchenSystem>().BackPanelToggle = new GameObject("Back").AddComponent<StageToggle>();
            panel = Asleep("OpenKitchen", typeof(OpenKitchenPanelComponent), typeof(StageToggle)).GetComponent<OpenKitchenPanelComponent>();
            // Toggle is the button the test clicks, and Target, a Stove camera target, is where
            // that click would send the camera.
            panel.Toggle = new GameObject("Button").AddComponent<StageToggle>();
            panel.InputBlocker = new GameObject("Blocker").AddComponent<Image>();
            panel.Target = Target(CameraTargetTag.Stove);
            Wake<OpenKitchenPanelComponent>(panel.gameObject);
            slot = Slot("Slot");
            // A live carrot entity, used as a piece of the slot's food that is still out.
            piece = Wake<ViewComponent>(Food(Asleep("Carrot", FoodParts), FoodType.Carrot)).gameObject;
            camera = Camera(CameraTargetTag.Table);
        });
        EngineHost.Step();
        // Kept so the camera's target can be compared by reference, since it must stay this very
        // object.
        var table = camera.CameraTarget.Value;
        // An OutsideFoodComponent placed in the slot's ItemContainer with the carrot among its
        // Pieces is how the slot's food counts as still out.
        var food = new GameObject("SlotIngredient").AddComponent<OutsideFoodComponent>();
        food.Pieces.Add(piece.GetComponent<EntityBehaviour>().Entity);
        slot.ItemContainer.Value = food;
        // A finger taps the button while a piece of the slot's food is still out: the camera waits for it.
        EngineHost.SetTouches(new Touch());
        Click(panel.Toggle);
        EngineHost.Run(60);
        Assert.Same(table, camera.CameraTarget.Value);

        // The panel's target goes before the piece does: the wait stops and the camera stays.
        UnityEngine.Object.Destroy(panel.Target.gameObject);
        EngineHost.Run(60);
        Assert.Same(table, camera.CameraTarget.Value);
    }

    [Fact]
    public void TheFridgeOpensWhileTheCameraIsOnItAndItsPadOnceTheCameraSettles()
    {
        InventoriesContainerComponent fridge = null;
        Animator pad = null;
        CameraComponent camera = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            fridge = Wake<InventoriesContainerComponent>(Asleep("Fridge", typeof(InventoriesContainerComponent), typeof(Animator), typeof(InteractableComponent)));
            pad = Wake<Animator>(Asleep("Pad", typeof(PandaPadComponent), typeof(Animator)));
            camera = Camera(CameraTargetTag.Table);
        });
        EngineHost.Step();
        // While the camera is on the table, the fridge does not take input.
        Assert.False(fridge.GetComponent<InteractableComponent>().IsInteractable.Value);
        // The state changes to Transitioning before the target does. The fridge then opens on the
        // target change alone, while the pad stays shut until the state returns to Idle.
        camera.State.Value = CameraState.Transitioning;
        camera.CameraTarget.Value = Target(CameraTargetTag.Fridge);
        Assert.True(fridge.IsOpen.Value);
        Assert.True(fridge.GetComponent<Animator>().GetBool(AnimatorParameters.IsOn));
        Assert.True(fridge.GetComponent<InteractableComponent>().IsInteractable.Value);
        Assert.False(pad.GetBool(AnimatorParameters.IsOpen));
        camera.State.Value = CameraState.Idle;
        Assert.True(pad.GetBool(AnimatorParameters.IsOpen));

        // A move back to the table closes both the fridge and the pad at once, with the camera
        // still Idle.
        camera.CameraTarget.Value = Target(CameraTargetTag.Table);
        Assert.False(fridge.IsOpen.Value);
        Assert.False(pad.GetBool(AnimatorParameters.IsOpen));
    }

    /// <summary>
    /// Makes a DataProxy with a new HasUnlocked flag, false by default in UniRx, and the given
    /// proxies as its parts. The layout test flips these flags.
    /// </summary>
    static DataProxy Proxy(params DataProxy[] parts)
    {
        var proxy = ScriptableObject.CreateInstance<DataProxy>();
        proxy.HasUnlocked = new BoolReactiveProperty();
        proxy.DataProxies.AddRange(parts);
        return proxy;
    }

    [Fact]
    public void TheFridgeLayoutFollowsTheBundlesBoughtAndTheVegetarianSetting()
    {
        var layouts = new Dictionary<string, GlobalInventoryPreference>();
        var parts = new[] { Proxy(), Proxy(), Proxy(), Proxy() };
        var bundle = Proxy(parts);
        FridgeInventorySystem fridge = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            fridge = GameStart.SystemOf<FridgeInventorySystem>();
            // Every public field of type GlobalInventoryReactiveProperty gets a new preference,
            // stored under the field's name. The asserts can then name the layout the system
            // picked, such as MeatLocked.
            foreach (var field in typeof(FridgeInventorySystem).GetFields().Where(f => f.FieldType == typeof(GlobalInventoryReactiveProperty)))
                field.SetValue(fridge, new GlobalInventoryReactiveProperty(layouts[field.Name] = ScriptableObject.CreateInstance<GlobalInventoryPreference>()));
            fridge.IAPBundleDataProxy = bundle;
            fridge.VegetarianModeDataProxy = Proxy();
            fridge.FridgeFood = new GameObject("Food").AddComponent<InventoryLayoutComponent>();
            fridge.FridgeShelves = new GameObject("Shelves").AddComponent<InventoryLayoutComponent>();
        });
        EngineHost.Step();
        // With nothing unlocked, both the food and the shelves show their locked layouts.
        Assert.Same(layouts["MeatLocked"], fridge.FridgeFood.Inventory.Value);
        Assert.Same(layouts["ShelvesLocked"], fridge.FridgeShelves.Inventory.Value);

        // Unlocking one of the four parts, the third, gives the incomplete meat layout. The
        // shelves stay locked.
        parts[2].HasUnlocked.Value = true;
        Assert.Same(layouts["MeatIncompleteUnlocked"], fridge.FridgeFood.Inventory.Value);
        // After this settings change the food layout becomes the vegetarian version of the same
        // incomplete one, and the shelves are unchanged.
        Publish(new SettingsDataChangedEvent(DRATEREX.Base.GameSettings.DPGameSettingsModuleType.CUSTOM, true));
        Assert.Same(layouts["VegetarianIncompleteUnlocked"], fridge.FridgeFood.Inventory.Value);
        Assert.Same(layouts["ShelvesLocked"], fridge.FridgeShelves.Inventory.Value);

        // Unlocking the bundle gives the full layouts for both, even though parts 0, 1 and 3 are
        // still locked.
        bundle.HasUnlocked.Value = true;
        Assert.Same(layouts["VegetarianUnlocked"], fridge.FridgeFood.Inventory.Value);
        Assert.Same(layouts["ShelvesUnlocked"], fridge.FridgeShelves.Inventory.Value);
    }

    [Fact]
    public void TappingAFridgeFoodPutsItInTheFirstEmptySlotAndAFullTrayTakesNoMore()
    {
        var slots = new List<InventoryComponent>();
        DragComponent tomato = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            Icons(FoodType.Tomato, FoodType.Apple);
            Wake<InventoriesContainerComponent>(Asleep("Fridge", typeof(InventoriesContainerComponent), typeof(Animator))).IsOpen.Value = true;
            tomato = Asleep("Tomato", typeof(InventoryItemComponent), typeof(DragComponent), typeof(Animator)).GetComponent<DragComponent>();
            tomato.GetComponent<InventoryItemComponent>().Ingredient = Food(Prefab("TomatoFood", FoodParts), FoodType.Tomato);
            tomato.GetComponent<InventoryItemComponent>().Substitute = Prefab("TomatoModel");
            Wake<DragComponent>(tomato.gameObject);
            for (int i = 0; i < 3; i++)
                slots.Add(Slot("Slot" + i));
        });
        var added = Published<AddIngredientFromFridgeToInventory>();
        EngineHost.Run(2);
        // Slot0 already holds an apple, so the first tap must skip it and fill Slot1, the first
        // empty slot.
        slots[0].ItemPrefab.Value = Food(Prefab("AppleFood", FoodParts), FoodType.Apple);
        Send(tomato.gameObject, ExecuteEvents.pointerClickHandler);
        EngineHost.Run(2);
        // Slot1 gets the tomato's Ingredient prefab, one serialized item, and a single icon under
        // IconParent made from the Tomato prefab passed to Icons.
        Assert.Same(tomato.GetComponent<InventoryItemComponent>().Ingredient, slots[1].ItemPrefab.Value);
        Assert.Single(slots[1].SerializedItems);
        var icon = Assert.Single(slots[1].GetComponent<DragOutsideComponent>().IconParent.Cast<Transform>());
        Assert.Equal(FoodType.Tomato, icon.GetComponent<FoodTypeComponent>().Type);

        // With no frame between taps, the second tap fills Slot2. The third finds all three slots
        // taken, so only two AddIngredientFromFridgeToInventory events are published.
        Send(tomato.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.Same(tomato.GetComponent<InventoryItemComponent>().Ingredient, slots[2].ItemPrefab.Value);
        Send(tomato.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.Equal(2, added.Count);
    }

    // The fridge open before the camera with a tomato whose model (a renderer on a body) is pooled once a recipe starts.
    static (DragComponent tomato, CameraComponent camera) FridgeScene()
    {
        DragComponent tomato = null;
        CameraComponent camera = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            Wake<InventoriesContainerComponent>(Asleep("Fridge", typeof(InventoriesContainerComponent), typeof(Animator), typeof(InteractableComponent)));
            Wake<Animator>(Asleep("Pad", typeof(PandaPadComponent), typeof(Animator)));
            tomato = Asleep("Tomato", typeof(InventoryItemComponent), typeof(DragComponent), typeof(Animator)).GetComponent<DragComponent>();
            tomato.GetComponent<InventoryItemComponent>().Ingredient = Food(Prefab("TomatoFood", FoodParts), FoodType.Tomato);
            // The model has a renderer, a collider and a Rigidbody so the drag tests can check its
            // layer and isKinematic.
            tomato.GetComponent<InventoryItemComponent>().Substitute = Prefab("TomatoModel", typeof(FoodTypeComponent), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody));
            Wake<DragComponent>(tomato.gameObject);
            camera = Camera(CameraTargetTag.Fridge);
            Set(GameStart.SystemOf<DragOutsideSystem>(), "ingredientPrefab", Holder());
            var scenes = GameStart.SystemOf<RecipeSceneDependencyLoadingSystem>();
            // The chained assignment gives all six setup fields one shared object from Setup().
            scenes.RecipeCoreSetup = scenes.FridgeSetup = scenes.StoveSetup = scenes.OvenSetup = scenes.BBQSetup = scenes.CuttingBoardSetup = Setup();
        });
        EngineHost.Run(2);
        // The salad starts after two frames, and one more frame runs before the tests pick up the
        // tomato.
        GameStart.SystemOf<StreamSystem>().RecipeStartedAndFaded.Value = Recipe(RecipeType.Salad);
        EngineHost.Step();
        return (tomato, camera);
    }

    // Presses a fridge food and starts dragging it sideways.
    static GameObject PickUp(DragComponent food)
    {
        Send(food.gameObject, ExecuteEvents.pointerDownHandler, new PointerEventData(null) { position = new Vector2(960, 540) });
        // Begin-drag carries a rightward delta and names the food as pointerDrag. The drag then
        // moves the pointer 40 px right of the press.
        Send(food.gameObject, ExecuteEvents.beginDragHandler, new PointerEventData(null) { position = new Vector2(960, 540), delta = Vector2.right, pointerDrag = food.gameObject });
        Send(food.gameObject, ExecuteEvents.dragHandler, new PointerEventData(null) { position = new Vector2(1000, 540) });
        // The DragComponent's Target holds the model that was taken out, so the tests can check
        // it.
        return food.Target.Value;
    }

    [Fact]
    public void AFridgeFoodLetGoAwayFromTheSlotsAndPickedUpAgainAtOnceStaysUnderTheFinger()
    {
        var (tomato, _) = FridgeScene();
        // Let go away from any slot, then picked up again before the drag's Duration (0.2 s) is over.
        PickUp(tomato);
        Send(tomato.gameObject, ExecuteEvents.endDragHandler, new PointerEventData(null) { position = new Vector2(1000, 540) });
        // Counting 60 frames to the second, as the five-second test does, these six frames are 0.1
        // s, so the first drag's 0.2 s is not yet over when the food is picked up again.
        EngineHost.Run(6);
        var model = PickUp(tomato);
        Assert.True(model.activeSelf);
        // Twenty more frames take the time well past the first drag's 0.2 s. The model must still
        // be shown and the Drag flag still set.
        EngineHost.Run(20);
        Assert.True(model.activeSelf);
        Assert.True(tomato.GetComponent<Animator>().GetBool(AnimatorParameters.Drag));
    }

    [Fact]
    public void AFridgeFoodHeldWhenTheCameraLeavesTheFridgeGetsBackItsLayerAndItsPhysics()
    {
        var (tomato, camera) = FridgeScene();
        var model = PickUp(tomato);
        // While held, the model is on the ignore-physics layer and kinematic.
        Assert.Equal(LayerUtilities.IgnorePhysicsLayer, model.layer);
        Assert.True(model.GetComponent<Rigidbody>().isKinematic);
        // Moving the camera to the table ends the hold in the same call. Activate turns off, and
        // the model returns to layer 0, Unity's Default layer, with non-kinematic physics.
        camera.CameraTarget.Value = Target(CameraTargetTag.Table);
        Assert.False(tomato.Activate.Value);
        Assert.Equal(0, model.layer);
        Assert.False(model.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void AnInventorySortsItsWholePiecesBeforeItsSlicesAndShowsHowManyGroupsItHolds()
    {
        InventoryComponent slot = null;
        GameStart.Compose(StartTests.DataFolder(), _ => slot = Slot("Slot"));
        EngineHost.Step();
        var types = new[] { SerializedItemType.Slice, SerializedItemType.Piece, SerializedItemType.Grate, SerializedItemType.Piece, SerializedItemType.Slice, SerializedItemType.Piece };
        slot.ItemTypes.AddRange(types);
        // Each item's name is its type followed by its index: Slice0, Piece1, Grate2, Piece3,
        // Slice4 and Piece5.
        slot.SerializedItems.AddRange(types.Select((type, i) => type + "" + i));
        slot.GetComponent<DragOutsideComponent>().GroupThreshold = 2;
        slot.Intact.Value = false;
        Publish(new UndoInventoryEvent(slot));
        // The result puts pieces first, then slices, then grates, and each kind keeps its original
        // order.
        Assert.Equal(new[] { "Piece1", "Piece3", "Piece5", "Slice0", "Slice4", "Grate2" }, slot.SerializedItems);
        // The four group sizes add up to the six items. The group count, 4, is what the Amount
        // label shows two frames later.
        Assert.Equal(new[] { 1, 2, 1, 2 }, slot.GetComponent<DragOutsideComponent>().GroupsSize);
        EngineHost.Run(2);
        Assert.Equal("4", slot.GetComponentInChildren<Text>().text);
        // Amount is active, so the label is shown.
        Assert.True(slot.transform.Find("Amount").gameObject.activeSelf);
    }

    [Fact]
    public void TheInventoryOpensAtTheFridgeAndItsTrayFoldsOnceTheSlotsAreEmptied()
    {
        StageToggle panel = null, tray = null;
        CameraComponent camera = null;
        InventoryComponent slot = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            Icons(FoodType.Carrot);
            slot = Slot("Slot");
            panel = Wake<StageToggle>(Asleep("InventoryPanel", typeof(StageToggle)));
            tray = Asleep("Container", typeof(StageToggle)).GetComponent<StageToggle>();
            // The tray is a child of the inventory panel.
            tray.transform.SetParent(panel.transform);
            Wake<StageToggle>(tray.gameObject);
            camera = Camera(CameraTargetTag.Fridge, CameraState.Transitioning);
        });
        EngineHost.Step();
        // The panel stays off while the camera moves to the fridge. It turns on, together with its
        // tray, in the same call that makes the camera Idle.
        Assert.False(panel.IsOn);
        camera.State.Value = CameraState.Idle;
        Assert.True(panel.IsOn);
        Assert.True(tray.IsOn);

        slot.ItemPrefab.Value = Food(Prefab("Carrot", FoodParts), FoodType.Carrot);
        // A drag-out that ends while the slot still holds the carrot leaves the tray open. The
        // same event after the slot is emptied folds it.
        Publish(new DragOutsideEnd(slot.GetComponent<EntityBehaviour>().Entity));
        Assert.True(tray.IsOn);
        slot.ItemPrefab.Value = null;
        Publish(new DragOutsideEnd(slot.GetComponent<EntityBehaviour>().Entity));
        Assert.False(tray.IsOn);
    }

    [Fact]
    public void ASlotLetsGoOfTheFoodItGaveOutOnceAPieceOfItIsBinned()
    {
        InventoryComponent slot = null;
        GameObject piece = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            slot = Slot("Slot");
            piece = Wake<ViewComponent>(Food(Asleep("Carrot", FoodParts), FoodType.Carrot)).gameObject;
        });
        EngineHost.Step();
        var food = new GameObject("SlotIngredient").AddComponent<OutsideFoodComponent>();
        food.Pieces.Add(piece.GetComponent<EntityBehaviour>().Entity);
        slot.ItemContainer.Value = food;
        // Binning an object that is not one of the food's pieces leaves the slot's container in
        // place.
        Publish(new AddToTrashBin(new GameObject("Other").transform));
        Assert.Same(food, slot.ItemContainer.Value);
        // Binning the piece clears the container and deactivates the food object.
        Publish(new AddToTrashBin(piece.transform));
        Assert.Null(slot.ItemContainer.Value);
        Assert.False(food.gameObject.activeSelf);
    }

    [Fact]
    public void CachedLeftoversAreDestroyedOnRequestEvenWhenOneIsGoneAlreadyButNotThoseToldToStay()
    {
        GameStart.Compose(StartTests.DataFolder());
        EngineHost.Step();
        var leftovers = new[] { new GameObject("Crust"), new GameObject("Peel"), new GameObject("Stone"), new GameObject("Leaf") };
        // The first event lists four leftovers to remove, and the second lists Leaf as one to
        // keep.
        Publish(new WillRemoveEvent(leftovers, new GameObject[0]));
        Publish(new WillRemoveEvent(new GameObject[0], new[] { leftovers[3] }));
        // Destroy takes effect by the following Step, so the cache still lists Peel as a destroyed
        // object when RemoveCacheEvent arrives.
        UnityEngine.Object.Destroy(leftovers[1]);
        EngineHost.Step();
        Publish(new RemoveCacheEvent());
        EngineHost.Step();
        // Unity's equality makes a destroyed object equal null. Crust, Peel and Stone are gone,
        // Leaf remains, and the cache is empty.
        Assert.Equal(new[] { true, true, true, false }, leftovers.Select(l => l == null));
        Assert.Empty(GameStart.SystemOf<RemovedFromInventorySystem>().Cache);
    }

    /// <summary>
    /// A pointer event that carries nothing but a raycast hit at the given world point.
    /// </summary>
    static PointerEventData At(Vector3 world) => new PointerEventData(null) { pointerCurrentRaycast = new RaycastResult { worldPosition = world } };

    [Fact]
    public void DraggingTheFridgeShelvesMovesThemTogetherAndStopsAtTheEdge()
    {
        InventoriesContainerComponent fridge = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            fridge = Asleep("Fridge", typeof(InventoriesContainerComponent), typeof(DragComponent)).GetComponent<InventoriesContainerComponent>();
            // Clamped movement, a view 2 high centred on the fridge with edges at ±1, and two
            // shelves each 6 high with edges at ±3.
            fridge.MovementType = MovementType.Clamped;
            fridge.ViewBounds = new Bounds(Vector3.zero, new Vector3(0, 2, 0));
            for (int i = 0; i < 2; i++)
            {
                var shelf = new GameObject("Shelf" + i).AddComponent<InventoryLayoutComponent>();
                shelf.ContentBounds = new Bounds(Vector3.zero, new Vector3(0, 6, 0));
                fridge.Inventories.Add(shelf);
            }
            Wake<InventoriesContainerComponent>(fridge.gameObject);
        });
        EngineHost.Step();
        // Dragging from the origin to one unit below it moves both shelves together to y = −1.
        Send(fridge.gameObject, ExecuteEvents.pointerDownHandler, At(Vector3.zero));
        Send(fridge.gameObject, ExecuteEvents.beginDragHandler, At(Vector3.zero));
        Send(fridge.gameObject, ExecuteEvents.dragHandler, At(Vector3.down));
        EngineHost.Step();
        Assert.Equal(new[] { -1f, -1f }, fridge.Inventories.Select(s => s.transform.localPosition.y));
        // The shelves' top edge (3 above them) stops at the view's (1 above the fridge).
        Send(fridge.gameObject, ExecuteEvents.dragHandler, At(6 * Vector3.down));
        EngineHost.Step();
        // Unclamped, the shelves would reach −6. They stop at −2, where their top edge, 3 − 2 = 1,
        // meets the view's top.
        Assert.Equal(new[] { -2f, -2f }, fridge.Inventories.Select(s => s.transform.localPosition.y));
    }

    [Fact]
    public void AVerticalSwipeOnACellScrollsTheRingAndBringsTheLastCellRoundToTheTop()
    {
        ScrollRect scroll = null;
        var cells = new List<RectTransform>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            scroll = Asleep("Recipes", typeof(RectTransform), typeof(ScrollRect), typeof(ScrollViewComponent), typeof(GridLayoutGroup)).GetComponent<ScrollRect>();
            // With horizontal off, any sideways part of a drag is dropped.
            scroll.horizontal = false;
            scroll.GetComponent<ScrollViewComponent>().GridLayoutGroup = scroll.GetComponent<GridLayoutGroup>();
            scroll.viewport = (RectTransform)new GameObject("Viewport", typeof(RectTransform)).transform;
            scroll.viewport.SetParent(scroll.transform, false);
            scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
            scroll.content.SetParent(scroll.viewport, false);
            for (int i = 0; i < 3; i++)
            {
                cells.Add((RectTransform)new GameObject("Cell" + i, typeof(RectTransform)).transform);
                cells[i].SetParent(scroll.content, false);
                // The cells sit at y = 50, −50 and −150, 100 apart.
                cells[i].anchoredPosition = new Vector2(0, 50 - 100 * i);
            }
            Wake<ScrollRect>(scroll.gameObject);
        });
        EngineHost.Step();
        // The swipe is sent to Cell0 rather than to the ScrollRect, and the content still moves by
        // the full −60 delta.
        Send(cells[0].gameObject, ExecuteEvents.beginDragHandler, new PointerEventData(null) { delta = Vector2.down });
        Send(cells[0].gameObject, ExecuteEvents.dragHandler, new PointerEventData(null) { delta = new Vector2(0, -60) });
        Assert.Equal(-60f, scroll.content.anchoredPosition.y);
        // Cell2, at content y −150, moves to 150, one step of 100 above Cell0's 50. Cell1 keeps
        // −50.
        Assert.Equal(150f, cells[2].anchoredPosition.y);
        Assert.Equal(-50f, cells[1].anchoredPosition.y);
    }

    // What holds the food taken out of a slot.
    static GameObject Holder()
    {
        var holder = Prefab("Ingredient", typeof(ViewComponent), typeof(OutsideFoodComponent));
        holder.GetComponent<ViewComponent>().Transforms.Add(holder.transform);
        return holder;
    }

    // The kitchen for a drag out of the tray: the camera at the origin looking along z at a board (layer 5) two wide,
    // 5 ahead, the undo button, and a slot whose food can be dropped on the board.
    static (InventoryComponent slot, GameObject carrot) DragScene()
    {
        InventoryComponent slot = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            Camera(CameraTargetTag.Table);
            var board = new GameObject("Board").AddComponent<BoxCollider>();
            // The board covers x and y from −1 to 1 at z = 5. Its layer, 5, is the one the
            // releaseMask 1 << 5 = 32 selects.
            board.size = new Vector3(2, 2, 0.1f);
            board.transform.position = new Vector3(0, 0, 5);
            board.gameObject.layer = 5;
            Set(GameStart.SystemOf<DragOutsideSystem>(), "ingredientPrefab", Holder());
            Icons(FoodType.Carrot);
            var undo = GameStart.SystemOf<UndoSystem>();
            undo.UndoToggle = new GameObject("Undo").AddComponent<StageToggle>();
            undo.UndoPanelToggle = new GameObject("UndoPanel").AddComponent<StageToggle>();
            undo.BackComponent = new GameObject("Back").AddComponent<BackComponent>();
            slot = Slot("Slot");
            var drag = slot.GetComponent<DragComponent>();
            drag.releaseMask = 1 << 5;
            // The chained assignment sets both of these fields to false.
            drag.BackToOriginAfterReleaseTrue = drag.DestroyTargetAfterReleaseFalse = false;
        });
        // The carrot goes into the slot only after two frames, once the scene has started.
        EngineHost.Run(2);
        var carrot = Food(Prefab("Carrot", FoodParts), FoodType.Carrot);
        slot.ItemPrefab.Value = carrot;
        return (slot, carrot);
    }

    // Picks the slot's food up at the middle of the screen and drags it sideways to the given screen point.
    static GameObject DragOut(InventoryComponent slot, Vector2 to)
    {
        var middle = new Vector2(960, 540);
        Send(slot.gameObject, ExecuteEvents.pointerDownHandler, new PointerEventData(null) { position = middle });
        Send(slot.gameObject, ExecuteEvents.beginDragHandler, new PointerEventData(null) { position = middle, delta = Vector2.right, pointerDrag = slot.gameObject });
        Send(slot.gameObject, ExecuteEvents.dragHandler, new PointerEventData(null) { position = to });
        // Read before end-drag, because two frames after a drop on the board the holder is found
        // destroyed.
        var food = slot.GetComponent<DragComponent>().Target.Value;
        Send(slot.gameObject, ExecuteEvents.endDragHandler, new PointerEventData(null) { position = to });
        return food;
    }

    [Fact]
    public void FoodDraggedOutOfASlotOntoTheBoardStaysWhereItIsDropped()
    {
        var (slot, _) = DragScene();
        var added = Published<RecordIngredientAdd>();
        var ended = Published<DragOutsideEnd>();
        // The drop is 100 px right of the 960 middle, and the piece comes to rest with x above
        // 0.1.
        var food = DragOut(slot, new Vector2(1060, 540));
        var piece = food.transform.GetChild(0);
        var dropped = piece.position;
        Assert.Equal("Carrot(Clone)", piece.name);
        Assert.Null(slot.ItemPrefab.Value);
        Assert.True(dropped.x > 0.1f);
        EngineHost.Run(2);
        // Two frames later the piece is unparented at the spot it was dropped. One
        // RecordIngredientAdd names it, one DragOutsideEnd names the slot's entity, and the holder
        // compares equal to null.
        Assert.Null(piece.parent);
        Assert.Equal(dropped, piece.position);
        Assert.Same(piece.gameObject, Assert.Single(added).Target);
        Assert.Same(slot.GetComponent<EntityBehaviour>().Entity, Assert.Single(ended).Inventory);
        Assert.True(food == null);
    }

    [Fact]
    public void FoodDroppedOffTheBoardFliesBackIntoItsSlot()
    {
        var (slot, carrot) = DragScene();
        // This drop is 940 px right of the middle, far beyond the 1060 drop that landed on the
        // board.
        var food = DragOut(slot, new Vector2(1900, 540));
        var piece = food.transform.GetChild(0).gameObject;
        // After 16 frames the slot holds the carrot and one item again, its container is cleared,
        // and the piece is hidden.
        EngineHost.Run(16);
        Assert.Same(carrot, slot.ItemPrefab.Value);
        Assert.Single(slot.SerializedItems);
        Assert.Null(slot.ItemContainer.Value);
        Assert.False(piece.activeSelf);
    }

    [Fact]
    public void TheBinOpensOnceTheCameraIsOnItAndDestroysWhatIsDroppedIntoIt()
    {
        TrashCanComponent bin = null;
        MoveToTrashCanComponent dropZone = null;
        CameraComponent camera = null;
        DragComponent slot = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            var trash = GameStart.SystemOf<MoveToTrashCanSystem>();
            trash.SmokePrefab = Prefab("Smoke", typeof(ParticleSystem));
            trash.InitTransform = trash.transform;
            bin = Asleep("TrashCan", typeof(TrashCanComponent), typeof(Animator)).GetComponent<TrashCanComponent>();
            bin.Walls = new[] { new GameObject("Wall") };
            new GameObject("Inside", typeof(AbsorbComponent)).transform.SetParent(bin.transform);
            Wake<TrashCanComponent>(bin.gameObject);
            dropZone = Asleep("DropZone", typeof(MoveToTrashCanComponent)).GetComponent<MoveToTrashCanComponent>();
            dropZone.InputAnchor = new GameObject("Mouth").transform;
            dropZone.InputAnchor.position = new Vector3(0, 1, 0);
            Wake<MoveToTrashCanComponent>(dropZone.gameObject);
            slot = Slot("Slot").GetComponent<DragComponent>();
            camera = Camera(CameraTargetTag.Table);
        });
        EngineHost.Step();
        // The drop zone stays inactive until the camera heads for the bin. It turns active in the
        // same call that sets the state to Transitioning.
        Assert.False(dropZone.gameObject.activeSelf);
        camera.CameraTarget.Value = Target(CameraTargetTag.TrashBin);
        camera.State.Value = CameraState.Transitioning;
        Assert.True(dropZone.gameObject.activeSelf);
        // At 60 frames to the second, the bin is still shut at a third of a second and open at
        // half a second, with its animator flag set and its wall shown.
        EngineHost.Run(20);
        Assert.False(bin.IsOpen);
        EngineHost.Run(10);
        Assert.True(bin.IsOpen);
        Assert.True(bin.GetComponent<Animator>().GetBool(AnimatorParameters.IsOpen));
        Assert.True(bin.Walls[0].activeSelf);

        // Food of a slot let go over the drop zone (the drag system's hit and release) flies into the bin's mouth.
        var piece = new GameObject("Peel").transform;
        piece.SetParent(new GameObject("Carrot").transform);
        slot.Target.Value = piece.parent.gameObject;
        slot.HitObject.Value = dropZone.gameObject;
        slot.Target.Value = null;
        // Fifteen frames carry the peel to the mouth at (0, 1, 0).
        EngineHost.Run(15);
        Assert.Equal(dropZone.InputAnchor.position, piece.position);

        var destroyed = Published<DestroyIngredientEvent>();
        var binned = Published<AddToTrashBin>();
        // Adding the peel to the bin's AbsorbComponent publishes, in the same call, one
        // DestroyIngredientEvent for it and one AddToTrashBin listing its transform.
        bin.GetComponentInChildren<AbsorbComponent>().Items.Add(piece.gameObject);
        Assert.Same(piece.gameObject, Assert.Single(destroyed).Ingredient);
        Assert.Equal(new[] { piece }, Assert.Single(binned).Ingredients);
    }

    [Fact]
    public void FoodFallingIntoTheRetrieverOfTheStationInViewShrinksAndComesBackAtItsAnchor()
    {
        ObjectRetrieverComponent retriever = null;
        Collider food = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            retriever = Asleep("Retriever", typeof(ObjectRetrieverComponent), typeof(CameraTagComponent), typeof(ViewComponent)).GetComponent<ObjectRetrieverComponent>();
            // The tag Table matches the camera made below, so this retriever's station is the one
            // in view.
            retriever.GetComponent<CameraTagComponent>().Tag = CameraTargetTag.Table;
            retriever.GetComponent<ViewComponent>().Transforms.Add(retriever.transform);
            retriever.TriggerArea = new GameObject("Floor").AddComponent<BoxCollider>();
            var anchor = Asleep("Anchor", typeof(InputAnchorComponent)).GetComponent<InputAnchorComponent>();
            anchor.InputAnchor = anchor.transform;
            anchor.transform.position = new Vector3(0, 2, 0);
            retriever.InputAnchor = Wake<InputAnchorComponent>(anchor.gameObject);
            Wake<ObjectRetrieverComponent>(retriever.gameObject);
            food = Wake<BoxCollider>(Asleep("Olive", typeof(FoodTypeComponent), typeof(Rigidbody), typeof(BoxCollider)));
            Camera(CameraTargetTag.Table);
        });
        var completed = Published<ObjectRetrievalCompleted>();
        EngineHost.Step();
        // Entering the floor trigger makes the olive kinematic immediately.
        EngineHost.SendTrigger("OnTriggerEnter", retriever.TriggerArea, food);
        Assert.True(food.attachedRigidbody.isKinematic);
        // Six frames in, the olive is shrinking. By frame 16 one completion has been published and
        // it is back at scale 1 at the anchor's (0, 2, 0), non-kinematic again.
        EngineHost.Run(6);
        Assert.True(food.transform.localScale.x < 1);
        EngineHost.Run(10);
        Assert.Single(completed);
        Assert.Equal(Vector3.one, food.transform.localScale);
        Assert.Equal(new Vector3(0, 2, 0), food.transform.position);
        Assert.False(food.attachedRigidbody.isKinematic);

        // Food put away while it shrinks still comes back whole, with its physics and its completion.
        EngineHost.SendTrigger("OnTriggerEnter", retriever.TriggerArea, food);
        EngineHost.Run(6);
        // Deactivated six frames into the shrink and reactivated a frame later, the olive must
        // still finish with a second completion.
        food.gameObject.SetActive(false);
        EngineHost.Step();
        food.gameObject.SetActive(true);
        Assert.Equal(2, completed.Count);
        Assert.Equal(Vector3.one, food.transform.localScale);
        Assert.False(food.attachedRigidbody.isKinematic);
    }

    [Fact]
    public void UndoPutsTheLastPieceTakenOutBackIntoItsSlotAndWithNothingLeftDoesNothing()
    {
        var (slot, carrot) = DragScene();
        var food = DragOut(slot, new Vector2(1060, 540));
        var piece = food.transform.GetChild(0).gameObject;
        EngineHost.Run(2);
        var undone = Published<UndoIngredientEvent>();
        // This is the UndoToggle that DragScene set. Two frames after the drop, clicking it
        // publishes one UndoIngredientEvent for the dropped piece's entity.
        var undo = GameStart.SystemOf<UndoSystem>().UndoToggle.gameObject;
        Send(undo, ExecuteEvents.pointerClickHandler);
        Assert.Same(piece.GetComponent<EntityBehaviour>().Entity, Assert.Single(undone).Entity);
        // Thirty frames bring the piece back: the slot holds the carrot and one item, and the
        // piece is hidden.
        EngineHost.Run(30);
        Assert.Same(carrot, slot.ItemPrefab.Value);
        Assert.Single(slot.SerializedItems);
        Assert.False(piece.activeSelf);

        // With nothing left to undo, a second click publishes nothing, so the list still holds one
        // event.
        Send(undo, ExecuteEvents.pointerClickHandler);
        Assert.Single(undone);
    }

    /// <summary>
    /// Sets the mouse position and button 0, then runs one frame, so each call is exactly one frame
    /// of input.
    /// </summary>
    static void Mouse(Vector3 at, bool down)
    {
        EngineHost.MousePosition = at;
        EngineHost.SetMouseButton(0, down);
        EngineHost.Step();
    }

    [Fact]
    public void ADraggedFoodFollowsThePointerAcrossTheStationAndATappedOneFlips()
    {
        DragTapComponent station = null;
        Rigidbody shrimp = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            Camera(CameraTargetTag.Table);
            station = Asleep("Wok", typeof(DragTapComponent), typeof(StageToggle), typeof(ViewComponent)).GetComponent<DragTapComponent>();
            // The wok allows both dragging and tapping, drags on a vertical plane, and is switched
            // on.
            station.Drag = station.Tap = true;
            station.DragPlane = DragPlane.Vertical;
            station.GetComponent<StageToggle>().IsOn = true;
            Wake<DragTapComponent>(station.gameObject);
            shrimp = new GameObject("Shrimp", typeof(Rigidbody), typeof(BoxCollider), typeof(MeshRenderer), typeof(FoodTypeComponent), typeof(DraggableComponent)).GetComponent<Rigidbody>();
            // The shrimp is created active at z = 5, in front of the camera.
            shrimp.transform.position = new Vector3(0, 0, 5);
        });
        EngineHost.Run(2);
        // The shrimp's screen point, so the press lands on it.
        var press = UnityEngine.Object.FindObjectOfType<Camera>().WorldToScreenPoint(shrimp.position);
        // Four frames with the button held, at 0, 40, 80 and then 200 px right. The station is
        // then dragging the shrimp, which has moved past x = 0.2 while y and z stay at 0 and 5.
        Mouse(press, true);
        Mouse(press + new Vector3(40, 0), true);
        Mouse(press + new Vector3(80, 0), true);
        Mouse(press + new Vector3(200, 0), true);
        Assert.True(station.Dragging.Value);
        Assert.Same(shrimp.transform, station.Target.Value);
        Assert.True(shrimp.position.x > 0.2f);
        Assert.Equal(new Vector2(0, 5), new Vector2(shrimp.position.y, shrimp.position.z));
        // Releasing ends the drag, clears the target and gives the shrimp its physics back.
        Mouse(press + new Vector3(200, 0), false);
        Assert.False(station.Dragging.Value);
        Assert.Null(station.Target.Value);
        Assert.False(shrimp.isKinematic);

        press = UnityEngine.Object.FindObjectOfType<Camera>().WorldToScreenPoint(shrimp.position);
        // A press and a release at the same point on two consecutive frames count as a tap.
        Mouse(press, true);
        Mouse(press, false);
        Assert.True(station.Tapping.Value);
        // Nine frames into the tap the shrimp is above y = 0.5. Ten frames later the tap is over
        // and the shrimp is non-kinematic again.
        EngineHost.Run(9);
        Assert.True(shrimp.position.y > 0.5f);
        EngineHost.Run(10);
        Assert.False(station.Tapping.Value);
        Assert.False(shrimp.isKinematic);
    }

    [Fact]
    public void TheFoodMenuIsLockedWhileItOpensAndOnceIdleServesASeatedCustomerWhileNoBucketIsAtWork()
    {
        Animator menu = null;
        BucketComponent bucket = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            menu = Wake<Animator>(Asleep("FoodMenu", typeof(FoodOrderComponent), typeof(InteractableComponent), typeof(StageToggle), typeof(Animator), typeof(ViewComponent)));
            var customer = Asleep("Moo", typeof(CharacterComponent), typeof(CustomerComponent), typeof(EaterComponent), typeof(Animator));
            customer.GetComponent<CharacterComponent>().State.Value = CharacterState.Sitting;
            Wake<CharacterComponent>(customer);
            bucket = Wake<BucketComponent>(Asleep("Bucket", typeof(BucketComponent)));
        });
        var interactable = menu.GetComponent<InteractableComponent>().IsInteractable;
        EngineHost.Step();
        // An update in the Opening state locks the menu by the next frame.
        Publish(new AnimatorStateEvent(menu, FoodMenuHashes.Opening, default, 0, AnimatorState.Update));
        EngineHost.Step();
        Assert.False(interactable.Value);
        // With the customer seated and the bucket idle, IdleClosed unlocks the menu.
        Publish(new AnimatorStateEvent(menu, FoodMenuHashes.IdleClosed, default, 0, AnimatorState.Update));
        EngineHost.Step();
        Assert.True(interactable.Value);
        // The same IdleClosed update while the bucket is active locks the menu again.
        bucket.IsActive.Value = true;
        Publish(new AnimatorStateEvent(menu, FoodMenuHashes.IdleClosed, default, 0, AnimatorState.Update));
        EngineHost.Step();
        Assert.False(interactable.Value);
    }

    static IEntity Recipe(RecipeType type)
    {
        var recipe = Asleep(type + "Recipe", typeof(RecipeTagComponent));
        recipe.GetComponent<RecipeTagComponent>().RecipeName = type;
        // Wake returns the EntityBehaviour, whose Entity goes into the recipe events.
        return Wake<EntityBehaviour>(recipe).Entity;
    }

    /// <summary>
    /// Wraps a new EnablerPreference holding the given commands. The enabler test compares these
    /// wrappers by reference.
    /// </summary>
    static EnablerPreferenceReactiveProperty Preference(params EnablableCommand[] commands)
    {
        var preference = ScriptableObject.CreateInstance<EnablerPreference>();
        preference.Enablables = new List<EnablableCommand>(commands);
        return new EnablerPreferenceReactiveProperty(preference);
    }

    [Fact]
    public void TheMenuOpensToACustomerReadyToOrderHintsWhenClosedAndLocksOnceTheyOrder()
    {
        FoodMenuEnablerSystem enabler = null;
        FoodMenuComponent menu = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            enabler = GameStart.SystemOf<FoodMenuEnablerSystem>();
            enabler.InteractablePreference = Preference();
            enabler.NotInteractablePreference = Preference();
            enabler.HintPreference = Preference();
            enabler.Interactable = new GameObject("MenuButton").AddComponent<InteractableComponent>();
            menu = Wake<FoodMenuComponent>(Asleep("FoodMenu", typeof(FoodMenuComponent)));
        });
        var preferences = Published<EnablerPreferenceChangedEvent>();
        EngineHost.Run(2);
        // The first two frames publish the not-interactable preference once and leave the button
        // locked.
        Assert.Same(enabler.NotInteractablePreference, Assert.Single(preferences).Preference);
        Assert.False(enabler.Interactable.IsInteractable.Value);

        // A ready-to-order event while the menu is open changes nothing. Once the menu is closed,
        // the same event unlocks the button and publishes the interactable preference.
        menu.IsClosed.Value = false;
        Publish(new ReadyToOrderEvent());
        Assert.False(enabler.Interactable.IsInteractable.Value);
        menu.IsClosed.Value = true;
        Publish(new ReadyToOrderEvent());
        Assert.True(enabler.Interactable.IsInteractable.Value);
        Assert.Same(enabler.InteractablePreference, preferences.Last().Preference);
        // Opening and closing the menu again, with no new event, publishes the hint preference.
        menu.IsClosed.Value = false;
        menu.IsClosed.Value = true;
        Assert.Same(enabler.HintPreference, preferences.Last().Preference);

        // Ordering a salad locks the button and returns to the not-interactable preference.
        Publish(new RecipeOrderedEvent { Recipe = Recipe(RecipeType.Salad) });
        Assert.False(enabler.Interactable.IsInteractable.Value);
        Assert.Same(enabler.NotInteractablePreference, preferences.Last().Preference);
    }

    [Fact]
    public void TheMenuShowsARecipeOnEachAnchorAndTurnsAWholePageAtOnce()
    {
        var recipes = new List<Transform>();
        FoodMenuTurnPageButton next = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            Wake<FoodMenuComponent>(Asleep("FoodMenu", typeof(FoodMenuComponent))).IsOrdering.Value = true;
            for (int i = 0; i < 3; i++)
            {
                var anchor = Asleep("Anchor" + i, typeof(RecipeAnchorComponent));
                // Anchor i has Index 2 − i and sits at x = 2 − i, so the anchor with index k is at
                // (k, 1, 0).
                anchor.GetComponent<RecipeAnchorComponent>().Index = new IntReactiveProperty(2 - i);
                anchor.transform.position = new Vector3(2 - i, 1, 0);
                Wake<RecipeAnchorComponent>(anchor);
            }
            for (int i = 0; i < 5; i++)
            {
                var recipe = Asleep("Recipe" + i, typeof(RecipeContainerComponent));
                recipe.GetComponent<RecipeContainerComponent>().Index = i;
                recipes.Add(Wake<Transform>(recipe));
            }
            next = Asleep("Next", typeof(FoodMenuTurnPageButton), typeof(Animator)).GetComponent<FoodMenuTurnPageButton>();
            next.PagesToTurn = 1;
            Wake<FoodMenuTurnPageButton>(next.gameObject);
        });
        EngineHost.Step();
        // A Maximizing command for the FoodMenu, after which 100 frames let the menu settle.
        Publish(new EnablerPreferenceChangedEvent(Preference(new EnablableCommand(EnablableType.FoodMenu, AnimatorCommands.Maximizing, Vector2.zero))));
        EngineHost.Run(100);
        var offScreen = new Vector3(10, 0, 0);
        // Recipes 0, 1 and 2 sit on the anchors with the same index, at x = 0, 1 and 2. Recipes 3
        // and 4 have no anchor and stay at (10, 0, 0).
        Assert.Equal(new[] { new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(2, 1, 0), offScreen, offScreen }, recipes.Select(r => r.position));

        var turned = Published<FoodMenuPageTurnedEvent>();
        // With PagesToTurn 1 and three anchors, one click publishes one event and shifts the
        // recipes by three. Recipes 3 and 4 take anchors 0 and 1, and recipes 0 to 2 go off
        // screen.
        Send(next.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.Single(turned);
        Assert.Equal(new[] { offScreen, offScreen, offScreen, new Vector3(0, 1, 0), new Vector3(1, 1, 0) }, recipes.Select(r => r.position));
    }

    [Fact]
    public void TheOrderedRecipesItemsAreMadeOnceWhenItStartsAndGoWhenItRestarts()
    {
        StageNavigationComponent pizza = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            var loading = GameStart.SystemOf<RecipeItemLoadingSystem>();
            // Pizza has two item prefabs and pasta has one, so only the two pizza items should
            // appear.
            loading.PizzaItems.Add(Prefab("Dough"));
            loading.PizzaItems.Add(Prefab("Tomatoes"));
            loading.PastaItems.Add(Prefab("Noodles"));
            var hints = GameStart.SystemOf<GenericStageHintSystem>();
            hints.RequiredHintDisablerPreference = ScriptableObject.CreateInstance<HintPreference>();
            hints.RequiredHintDisablerPreference.Hint = new Hint { EnablerPreference = Preference() };
            hints.OptionalHintDisablerPreference = hints.RequiredHintDisablerPreference;
            var scenes = GameStart.SystemOf<RecipeSceneDependencyLoadingSystem>();
            scenes.RecipeCoreSetup = scenes.FridgeSetup = scenes.StoveSetup = scenes.OvenSetup = scenes.BBQSetup = scenes.CuttingBoardSetup = ScriptableObject.CreateInstance<MultiSceneSetup>();
            // The shared scene setup has no scenes to load.
            scenes.RecipeCoreSetup.Setups = new Utilities.SceneSetup[0];
            Set(GameStart.SystemOf<DragOutsideSystem>(), "ingredientPrefab", Holder());
            pizza = Asleep("Pizza", typeof(StageNavigationComponent), typeof(RecipeTagComponent)).GetComponent<StageNavigationComponent>();
            pizza.GetComponent<RecipeTagComponent>().RecipeName = RecipeType.Pizza;
            Wake<StageNavigationComponent>(pizza.gameObject);
            Camera(CameraTargetTag.Table);
        });
        var items = GameStart.SystemOf<RecipeItemLoadingSystem>().transform;
        EngineHost.Step();
        Publish(new RecipeOrderedEvent { Recipe = Recipe(RecipeType.Pizza) });
        EngineHost.Run(2);
        // Ordering pizza creates Dough and Tomatoes under the loading system's transform, with
        // Unity's "(Clone)" suffix.
        Assert.Equal(new[] { "Dough(Clone)", "Tomatoes(Clone)" }, items.Cast<Transform>().Select(t => t.name));
        // Ordering pizza a second time creates nothing new, so there are still two children.
        Publish(new RecipeOrderedEvent { Recipe = Recipe(RecipeType.Pizza) });
        EngineHost.Run(2);
        Assert.Equal(2, items.childCount);

        // Moving to Step1 and then back to Step.None removes the items.
        pizza.CurrentStage.Value = new StepStage(Step.Step1, Stage.Stage1);
        EngineHost.Run(2);
        pizza.CurrentStage.Value = new StepStage(Step.None, Stage.Stage1);
        EngineHost.Run(2);
        Assert.Empty(items);
    }
}
