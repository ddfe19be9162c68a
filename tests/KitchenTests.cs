/*
 * Builds small kitchen scenes inside GameStart.Compose and drives them frame by frame through
 * EngineHost to check cooking stations: pots on a stove, a grill, bowls, condiments, stage
 * navigation with the camera, oven, blender, deep fryer, plates, bread, pasta, wok, salad, cutting
 * and barbecue. Static builders create each station's GameObjects with Asleep, fill in the fields
 * its systems read, then Wake them, and the tests copy the built parts out of the Compose callback
 * into locals. Time moves only through EngineHost.Step and Run, some with an explicit 0.25 s step,
 * so the frame counts in the asserts mark where a timed effect starts or ends. Events go in
 * through Publish and are watched through Events.OnEvent or Published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Scene;

// The cooking jobs of the kitchen, each run through the start with the entities a kitchen scene holds.
public class KitchenTests
{
    // A pot of the given heat type standing on a stove at the given heat, its absorb area holding one heatable.
    static (HeaterComponent heater, HeatableComponent food) PotOnStove(HeatType type, float stoveHeat, params Type[] potParts)
    {
        // The stove is a bare component added without Asleep or Wake; only its stoveHeat and its
        // transform matter here, since the heater's HeatSource points at that transform and the
        // callers give it a heat of 2, the intensity their comments count with.
        var stove = new GameObject("Stove").AddComponent<StoveComponent>();
        stove.stoveHeat.Value = stoveHeat;
        // The pot stays asleep while its parts and heater fields are set, and it is woken only on
        // the last line, after the food has been put in its absorb area.
        var pot = Asleep("Pot", typeof(HeaterComponent), typeof(ViewComponent));
        foreach (var part in potParts) pot.AddComponent(part);
        var heater = pot.GetComponent<HeaterComponent>();
        heater.HeatType.Value = type;
        // With a 0.5 s HeatInterval and callers stepping 0.25 s at a time, a pulse falls on every
        // second step, which is how the tests turn step counts into pulse counts.
        heater.HeatInterval = 0.5f;
        heater.HeatConductivity = 1;
        heater.HeatOrigin = pot.transform;
        heater.HeatSource.Value = stove.transform;
        // The view lists the pot's own transform.
        pot.GetComponent<ViewComponent>().Transforms.Add(pot.transform);
        var absorb = new GameObject("Absorb").AddComponent<AbsorbComponent>();
        absorb.transform.SetParent(pot.transform);
        var food = Asleep("Dumpling", typeof(HeatableComponent), typeof(MeshFilter), typeof(MeshRenderer));
        // The renderer gets a material built with a null shader, so the heatable does not start
        // without a material.
        food.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        // The food is put straight into the absorb area's Items, with no trigger sent, so it is
        // already in the pot at the first pulse.
        absorb.Items.Add(food);
        // Both are woken last, the pot before the food; the returned pair are the components the
        // tests read.
        return (Wake<HeaterComponent>(pot), Wake<HeatableComponent>(food));
    }

    /// <summary>
    /// Steam test: the food is captured out of the Compose callback into a local, because
    /// PotOnStove has to run inside that callback.
    /// </summary>
    [Fact]
    public void AHeatableSteamsOnAHeaterAtEachPulse()
    {
        HeatableComponent food = null;
        GameStart.Compose(StartTests.DataFolder(), _ => food = PotOnStove(HeatType.Steam, 2).food);
        // Intensity 2 steams 2 * 0.1 * 0.5 = 0.1 at each pulse of 0.5 s: ten pulses make it well cooked.
        EngineHost.Run(19, 0.25f);
        // Nineteen steps of 0.25 s reach 4.75 s, nine pulses of 0.5 s: 9 * 0.1 = 0.9 steamed, and
        // the expected cooked value is half of that, 0.45.
        Assert.Equal(0.9f, food.SteamedPercent.Value, 3);
        Assert.Equal(0.45f, food.CookedPercent.Value, 3);
        // The twentieth step reaches 5 s and the tenth pulse, so steamed reaches 1 and cooked 0.5.
        EngineHost.Step(0.25f);
        Assert.Equal(0.5f, food.CookedPercent.Value, 3);
    }

    [Fact]
    public void BoilingWaitsForThePotWaterToPassTheThreshold()
    {
        (HeaterComponent heater, HeatableComponent food) pot = default;
        WaterComponent water = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The pot also gets a TemperatureComponent, which makes boiling wait on its water;
            // HeatingSpeed 0.1 with intensity 2 gives the 5 s warm-up traced in the comment below.
            pot = PotOnStove(HeatType.Boil, 2, typeof(TemperatureComponent));
            var temperature = pot.heater.GetComponent<TemperatureComponent>();
            temperature.HeatingSpeed = 0.1f;
            // The water is a child of the pot; its PotWaterComponent is pointed at the pot's
            // temperature and at its own WaterComponent, which the test keeps to check the wave
            // height.
            var potWater = Asleep("Water", pot.heater.transform, typeof(PotWaterComponent), typeof(WaterComponent));
            potWater.GetComponent<PotWaterComponent>().Temperature = temperature;
            water = potWater.GetComponent<PotWaterComponent>().Water = potWater.GetComponent<WaterComponent>();
            // Only the water is woken here, since PotOnStove has already woken the pot and the
            // food.
            Wake<PotWaterComponent>(potWater);
        });
        // Intensity 2 warms the water to 1 - (3 - 2) * 0.15 = 0.85 over (1 - 0) / (2 * 0.1) = 5 s; the first
        // pulse, at 0.5 s, finds it not yet past 0.3 and boils nothing.
        EngineHost.Run(2, 0.25f);
        // A range rather than a value: the check only needs the temperature off zero and still
        // under the 0.3 threshold at the first pulse, whatever shape the warming takes.
        Assert.InRange(pot.heater.GetComponent<TemperatureComponent>().Temperature.Value, 0.01f, 0.3f);
        Assert.Equal(0f, pot.food.BoiledPercent.Value);
        // Eighteen more steps make twenty, 5 s in all, the end of the warm-up.
        EngineHost.Run(18, 0.25f);
        Assert.Equal(0.85f, pot.heater.GetComponent<TemperatureComponent>().Temperature.Value, 4);
        // The wave height follows the temperature: 0.85 of the water's MaxWaveHeight.
        Assert.Equal(0.85f * water.MaxWaveHeight, water.WaveHeight.Value, 4);
        // Once the water is past the threshold the later pulses boil some of the food but not all
        // of it, so only a range is asserted.
        Assert.InRange(pot.food.BoiledPercent.Value, 0.1f, 0.9f);
    }

    [Fact]
    public void AGrillBrownsOnlyWhatLiesWithinItsHeatDepthAndBurnsWhatIsBrowned()
    {
        HeatableComponent steak = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The steak's mesh has two vertices, one on the grill at y = 0 and one 0.02 above it,
            // with both colors zeroed, so the colors after one pulse show which vertex was heated.
            steak = PotOnStove(HeatType.Grill, 2).food;
            steak.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0, 0.02f, 0) }, colors = new Color[2] };
        });
        // One pulse at intensity 2 browns the vertex on the grill by 2 * 1 * 0.5 and burns it by 2 * 0.5 * 0.5;
        // the one 0.02 above, past the depth of 0.01, gets nothing.
        EngineHost.Run(2, 0.25f);
        // Two steps of 0.25 s hold exactly one pulse; the red channel carries the browning, 2 * 1
        // * 0.5 = 1, and the blue the burning, 2 * 0.5 * 0.5 = 0.5, on the first vertex only.
        Assert.Equal(new[] { new Color(1, 0, 0.5f, 0), new Color(0, 0, 0, 0) }, steak.GetComponent<MeshFilter>().mesh.colors);
        // The percentages follow the vertex on the grill: grilled 0.5 and burnt 0.25.
        Assert.Equal(0.5f, steak.GrilledPercent.Value);
        Assert.Equal(0.25f, steak.BurntPercent.Value);
        // The expected cooked value, 0.375, is the mean of 0.5 and 0.25.
        Assert.Equal(0.375f, steak.CookedPercent.Value);
    }

    // A bowl as the kitchen holds it, switched on: its absorb area is its own trigger and holds what enters
    // under itself; its shape takes food from its origin up to 0.1 above it, within 0.1 of its middle.
    static AbsorbComponent Bowl(string name, Transform parent)
    {
        // The bowl's own BoxCollider is the collider the tests send OnTriggerEnter and
        // OnTriggerExit to.
        var bowl = Asleep(name, parent, typeof(AbsorbComponent), typeof(ContainerComponent), typeof(StageToggle), typeof(ViewComponent), typeof(BoxCollider));
        var absorb = bowl.GetComponent<AbsorbComponent>();
        // The interaction area and the container are both the bowl itself, so absorbed food is
        // parented under the bowl, as the trigger test asserts.
        absorb.InteractionArea.Value = absorb.Container.Value = bowl.transform;
        var container = bowl.GetComponent<ContainerComponent>();
        container.Origin = bowl.transform;
        // Two keyframes, (0, 0.1) and (0.1, 0.1), make a flat curve: a half-width of 0.1 at every
        // height from 0 to 0.1 above the origin.
        container.Shape = new AnimationCurve(new Keyframe(0, 0.1f), new Keyframe(0.1f, 0.1f));
        // The toggle is set on before the bowl wakes.
        bowl.GetComponent<StageToggle>().IsOn = true;
        return Wake<AbsorbComponent>(bowl);
    }

    /// <summary>
    /// A free piece of food: a Rigidbody and a 2 cm box collider at the given position, with no
    /// other parts, joined to a bowl only through a trigger the test sends.
    /// </summary>
    static Collider Food(string name, Vector3 position)
    {
        var food = new GameObject(name);
        food.transform.position = position;
        food.AddComponent<Rigidbody>();
        var collider = food.AddComponent<BoxCollider>();
        collider.size = Vector3.one * 0.02f;
        return collider;
    }

    /// <summary>
    /// Trigger test: the bowl is built at the scene root, with no parent.
    /// </summary>
    [Fact]
    public void FoodEnteringABowlsTriggerJoinsTheBowlAndLeavesItOnExit()
    {
        AbsorbComponent bowl = null;
        GameStart.Compose(StartTests.DataFolder(), _ => bowl = Bowl("Bowl", null));
        // The tomato, 0.05 above the origin, lies within the bowl's shape.
        var tomato = Food("Tomato", new Vector3(0, 0.05f, 0));
        // A frame is stepped after the food is made and before the trigger is sent.
        EngineHost.Step();
        EngineHost.SendTrigger("OnTriggerEnter", bowl.GetComponent<Collider>(), tomato);
        Assert.Equal(new[] { tomato.gameObject }, bowl.Items);
        // Joining reparents the tomato under the bowl, which is both its interaction area and its
        // container.
        Assert.Same(bowl.transform, tomato.transform.parent);

        EngineHost.SendTrigger("OnTriggerExit", bowl.GetComponent<Collider>(), tomato);
        Assert.Empty(bowl.Items);
        // On exit the tomato is not left at the root: it is put under the AbsorbSystem's own
        // transform.
        Assert.Same(GameStart.SystemOf<AbsorbSystem>().transform, tomato.transform.parent);
    }

    [Fact]
    public void TheContainerCheckSortsOutTheFoodOutsideTheBowlsShape()
    {
        AbsorbComponent bowl = null;
        GameStart.Compose(StartTests.DataFolder(), _ => bowl = Bowl("Bowl", null));
        // Against a half-width of 0.1 over heights 0 to 0.1: the tomato at x 0.05, y 0.05 is
        // inside, the olive at x 0.3 is 0.2 past the side, and the egg at y -0.5 is below the
        // origin.
        var inside = Food("Tomato", new Vector3(0.05f, 0.05f, 0));
        var beside = Food("Olive", new Vector3(0.3f, 0.05f, 0));
        var under = Food("Egg", new Vector3(0, -0.5f, 0));
        EngineHost.Step();
        // All three are absorbed through the trigger whatever their place, so it is the check that
        // sorts them.
        foreach (var food in new[] { inside, beside, under })
            EngineHost.SendTrigger("OnTriggerEnter", bowl.GetComponent<Collider>(), food);

        // The check keeps the tomato in Items and moves the other two to OutsideItems, in the
        // order they entered.
        Publish(new CheckInContainerEvent());
        Assert.Equal(new[] { inside.gameObject }, bowl.Items);
        Assert.Equal(new[] { beside.gameObject, under.gameObject }, bowl.OutsideItems);
    }

    /// <summary>
    /// Condiment test: the soup is the only dish present when the chili is added.
    /// </summary>
    [Fact]
    public void ACondimentSeasonsTheDishesUntilFiveFramesAfterItIsGone()
    {
        DishComponent soup = null;
        GameStart.Compose(StartTests.DataFolder(), _ => soup = Wake<DishComponent>(Asleep("Soup", typeof(DishComponent))));
        var chili = new GameObject("Chili");
        // A chili of level 3 published as added raises the existing soup to 3 at once, with no
        // frame stepped between.
        chili.AddComponent<SpicyComponent>().Level = 3;
        Publish(new CondimentAddedRecord(chili));
        Assert.Equal(3, soup.SpicyLevel.Value);

        // The salad is made and woken after the condiment was added, outside Compose.
        var salad = Wake<DishComponent>(Asleep("Salad", typeof(DishComponent)));
        // Object.Destroy takes effect at the end of the current frame in Unity, so the chili is
        // gone from the first stepped frame on.
        UnityEngine.Object.Destroy(chili);
        EngineHost.Run(5);
        // Five frames after it is gone the soup still holds level 3.
        Assert.Equal(3, soup.SpicyLevel.Value);
        EngineHost.Step();
        // The sixth frame clears the soup to 0, and the salad made later also stands at 0.
        Assert.Equal(0, soup.SpicyLevel.Value);
        Assert.Equal(0, salad.SpicyLevel.Value);
    }

    // The kitchen's camera and a view of the given kind at (1, 2, 3), which the camera reaches in one second
    // once it looks at it.
    static (CameraComponent camera, CameraTarget view) CameraAndView(CameraTargetTag kind, bool looking = true)
    {
        // The camera object carries a Camera, a PhysicsRaycaster, the CameraComponent and the
        // NestedCamera whose three transforms are set next.
        var camera = Asleep("Camera", typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent), typeof(NestedCamera));
        var nested = camera.GetComponent<NestedCamera>();
        // Translation is the camera's own transform, so the camera's position is where a move
        // ends; rotation and zoom get separate empty objects.
        nested.TranslationTransform = camera.transform;
        nested.RotationTransform = new GameObject("Rotation").transform;
        nested.ZoomTransform = new GameObject("Zoom").transform;
        var view = View(kind);
        view.TargetTransform.position = new Vector3(1, 2, 3);
        // With looking false the target stays unset, so something else must point the camera at
        // the view, as the stage test does.
        if (looking) camera.GetComponent<CameraComponent>().CameraTarget.Value = view;
        // The camera is woken before the view.
        return (Wake<CameraComponent>(camera), Wake<CameraTarget>(view.gameObject));
    }

    // A view of the given kind, not yet woken, which the camera reaches in one second.
    static CameraTarget View(CameraTargetTag kind)
    {
        // The view is named after its kind, so a Stove view is called StoveView, and it is left
        // asleep so callers can still place its spot or wake it later.
        var view = Asleep(kind + "View", typeof(CameraTarget)).GetComponent<CameraTarget>();
        view.Type = kind;
        view.TargetTransform = new GameObject("Spot").transform;
        // The sequence is a TweenCameraSequence asset made on the spot, and its Duration of 1 is
        // the one-second move that the tests count frames against.
        view.SequenceDelegate = ScriptableObject.CreateInstance<TweenCameraSequence>();
        view.SequenceOptions.Duration = 1;
        return view;
    }

    // A recipe's stage navigation through the given stages.
    static StageNavigationComponent Recipe(params StagePreference.StageStep[] stages)
    {
        // The stages go into a fresh StagePreference asset; the recipe's tag gets RecipeType.None
        // before the recipe wakes.
        var preference = ScriptableObject.CreateInstance<StagePreference>();
        preference.Stages.AddRange(stages);
        var recipe = Asleep("Recipe", typeof(StageNavigationComponent), typeof(RecipeTagComponent));
        recipe.GetComponent<RecipeTagComponent>().RecipeName = RecipeType.None;
        recipe.GetComponent<StageNavigationComponent>().Preference = preference;
        return Wake<StageNavigationComponent>(recipe);
    }

    /// <summary>
    /// A tap is a pointer down followed by a pointer up on the same object, sent through
    /// ExecuteEvents with no movement between them.
    /// </summary>
    static void Tap(Component target)
    {
        Send(target.gameObject, ExecuteEvents.pointerDownHandler);
        Send(target.gameObject, ExecuteEvents.pointerUpHandler);
    }

    /// <summary>
    /// Builds a StageToggle entity, under the given parent or at the root, and wakes it at once.
    /// </summary>
    static StageToggle Toggle(string name, Transform parent = null) => Wake<StageToggle>(Asleep(name, parent, typeof(StageToggle)));

    /// <summary>
    /// Stage test: the stage's camera is the Stove camera and its one target switches StovePanel on
    /// by name.
    /// </summary>
    [Fact]
    public void AStageMovesTheCameraToItsViewAndSwitchesItsPanelsOnceThere()
    {
        StageNavigationComponent navigation = null;
        (CameraComponent camera, CameraTarget view) kitchen = default;
        StageToggle stovePanel = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // A StagePanel toggle stands beside the StovePanel one; the stage's operation names
            // only StovePanel.
            Toggle("StagePanel");
            stovePanel = Toggle("StovePanel");
            // The camera is built not looking, so the assert after the stage change shows that
            // setting the stage itself turned it to the view.
            kitchen = CameraAndView(CameraTargetTag.Stove, false);
            var stove = new StagePreference.StageCamera { Name = CameraTargetTag.Stove };
            var target = new StagePreference.StageTarget(stove);
            // The operation goes into Behaviours[1] of the stage target; the asserts show it is
            // applied only after the camera arrives.
            target.Behaviours[1].Operations.Add(new StagePreference.StageElement { isOn = true, customName = "StovePanel" });
            navigation = Recipe(new StagePreference.StageStep { Step = Step.Step1, Stage = Stage.Stage1, Camera = stove, Targets = new List<StagePreference.StageTarget> { target } });
        });
        var idle = 0;
        // Counts the StageNavigationEvents whose camera state is Idle, to show the arrival is
        // announced once.
        Events.OnEvent<StageNavigationEvent>().Where(e => e.CameraState == CameraState.Idle).Subscribe(_ => idle++);
        EngineHost.Step();

        // Setting CurrentStage starts the move at once: the target and the Transitioning state are
        // checked with no step taken.
        navigation.CurrentStage.Value = new StepStage(Step.Step1, Stage.Stage1);
        Assert.Same(kitchen.view, kitchen.camera.CameraTarget.Value);
        Assert.Equal(CameraState.Transitioning, kitchen.camera.State.Value);
        // After 59 frames the one-second move has not ended, and the panel is still off.
        EngineHost.Run(59);
        Assert.False(stovePanel.IsOn);
        EngineHost.Run(5);
        // Five frames later the camera stands at (1, 2, 3), is Idle, and the panel is on.
        Assert.Equal(new Vector3(1, 2, 3), kitchen.camera.transform.position);
        Assert.Equal(CameraState.Idle, kitchen.camera.State.Value);
        Assert.True(stovePanel.IsOn);
        // Sixty more frames of standing still publish no second Idle event.
        EngineHost.Run(60);
        Assert.Equal(1, idle);
    }

    [Fact]
    public void NextAdvancesTheStageAndWrapsToNoneAfterTheLast()
    {
        StageNavigationComponent navigation = null;
        StagePanelComponent panel = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // A recipe of two steps, Step1 and Step2, both at Stage1.
            navigation = Recipe(new StagePreference.StageStep(Step.Step1, Stage.Stage1), new StagePreference.StageStep(Step.Step2, Stage.Stage1));
            var stagePanel = Asleep("StagePanel", typeof(StagePanelComponent), typeof(CanvasGroup), typeof(StageToggle), typeof(UnityEngine.UI.Image));
            panel = stagePanel.GetComponent<StagePanelComponent>();
            // The panel's Image is its InputBlocker; Next and Serving are toggles under the panel.
            panel.InputBlocker = stagePanel.GetComponent<UnityEngine.UI.Image>();
            panel.Next = Toggle("Next", stagePanel.transform);
            panel.Serving = Toggle("Serving", stagePanel.transform);
            Wake<StagePanelComponent>(stagePanel);
        });
        // The first stage is set before any frame is stepped.
        navigation.CurrentStage.Value = new StepStage(Step.Step1, Stage.Stage1);
        EngineHost.Step();

        // A click on Next moves to Step2 at once and turns the input blocker on.
        Click(panel.Next);
        Assert.Equal(Step.Step2, navigation.CurrentStage.Value.Step);
        Assert.True(panel.InputBlocker.enabled);
        // The next frame turns both the Next toggle and the blocker off.
        EngineHost.Step();
        Assert.False(panel.Next.IsOn);
        Assert.False(panel.InputBlocker.enabled);
        // A click at the last step wraps to Step.None, keeping Stage1.
        Click(panel.Next);
        Assert.Equal(new StepStage(Step.None, Stage.Stage1), navigation.CurrentStage.Value);
    }

    [Fact]
    public void ServedAndBackAtTheStartTheCheeseAddedIsTakenAwayASecondLater()
    {
        StageNavigationComponent navigation = null;
        // The recipe has one step, Step4, and it is made current before the cheese is added.
        GameStart.Compose(StartTests.DataFolder(), _ => navigation = Recipe(new StagePreference.StageStep(Step.Step4, Stage.Stage1)));
        navigation.CurrentStage.Value = new StepStage(Step.Step4, Stage.Stage1);
        var cheese = new GameObject("Cheese");
        Publish(new CheeseAddRecord(cheese));
        // Going back to Step.None with the cheese in place is the served-and-back case.
        navigation.CurrentStage.Value = new StepStage(Step.None, Stage.Stage1);
        // After 50 frames the cheese still exists, and after 70 it is destroyed; both checks use
        // Unity's overloaded ==, which treats a destroyed object as null.
        EngineHost.Run(50);
        Assert.True(cheese != null);
        EngineHost.Run(20);
        Assert.True(cheese == null);
    }

    [Fact]
    public void AStepActivableShowsOnlyDuringItsSteps()
    {
        StageNavigationComponent navigation = null;
        GameStart.Compose(StartTests.DataFolder(), _ => navigation = Recipe(new StagePreference.StageStep(Step.Step1, Stage.Stage1)));
        // The stage is set to Step1 before the knife and the board exist.
        navigation.CurrentStage.Value = new StepStage(Step.Step1, Stage.Stage1);
        var knife = Asleep("Knife", typeof(StepActivableComponent));
        // The knife shows in Step1 only, the board in Step2 only.
        knife.GetComponent<StepActivableComponent>().ActiveSteps = new[] { Step.Step1 };
        var board = Asleep("Board", typeof(StepActivableComponent));
        board.GetComponent<StepActivableComponent>().ActiveSteps = new[] { Step.Step2 };
        Wake<StepActivableComponent>(knife);
        Wake<StepActivableComponent>(board);
        // Two frames pass before the first check.
        EngineHost.Step();
        EngineHost.Step();
        Assert.True(knife.activeSelf);
        Assert.False(board.activeSelf);

        // Changing the stage flips both at once, with no frame stepped.
        navigation.CurrentStage.Value = new StepStage(Step.Step2, Stage.Stage1);
        Assert.False(knife.activeSelf);
        Assert.True(board.activeSelf);
    }

    // An oven as the kitchen holds it, with its panel, its tray, the absorb area it cooks in and the camera
    // looking at it.
    static OvenComponent Oven()
    {
        // The OvenPanel toggle and the camera already looking at the Oven view are made before the
        // oven itself.
        Toggle("OvenPanel");
        CameraAndView(CameraTargetTag.Oven);
        var oven = Asleep("Oven", typeof(HeaterComponent), typeof(OvenComponent), typeof(StageToggle), typeof(Animator));
        var ovenComponent = oven.GetComponent<OvenComponent>();
        ovenComponent.OvenDoor = new GameObject("Door");
        ovenComponent.OvenButton = new GameObject("Button");
        // CookingOn and FinshOn are separate material objects, so the asserts can tell them apart
        // by reference.
        ovenComponent.Light = new OvenLight { Light = new GameObject("Light").AddComponent<MeshRenderer>(), CookingOn = new Material((Shader)null), FinshOn = new Material((Shader)null) };
        // The tray, a DragTapComponent, sits under the oven.
        new GameObject("Tray").AddComponent<DragTapComponent>().transform.SetParent(oven.transform);
        // The oven's absorb area is a bowl under the oven, built and switched on by Bowl.
        Bowl("Absorb", oven.transform);
        return Wake<OvenComponent>(oven);
    }

    [Fact]
    public void AnOvenSwitchedOnCooksForTenSecondsThenStops()
    {
        OvenComponent oven = null;
        GameStart.Compose(StartTests.DataFolder(), _ => oven = Oven());
        OvenHeatingCompleted completed = null;
        Events.OnEvent<OvenHeatingCompleted>().Subscribe(e => completed = e);
        var toggle = oven.GetComponent<StageToggle>();
        // Switching the toggle on starts cooking and shows the CookingOn material at once.
        toggle.IsOn = true;
        Assert.Same(oven.Light.CookingOn, oven.Light.Light.material);
        // 39 steps of 0.25 s reach 9.75 s with the oven still on.
        EngineHost.Run(39, 0.25f);
        Assert.True(toggle.IsOn);
        // The fortieth step reaches 10 s: the toggle is off, the completion is published with 1 in
        // its Precent field, and the light shows FinshOn.
        EngineHost.Step(0.25f);
        Assert.False(toggle.IsOn);
        Assert.Equal(1f, completed.Precent);
        Assert.Same(oven.Light.FinshOn, oven.Light.Light.material);
    }

    // Turns the camera to the cleaning view and lets it settle there, as at the end of a recipe.
    static void SettleOnTheCleaningView()
    {
        // FindObjectOfType returns the camera the caller built; the Cleaning view is made and
        // woken here and set as its target.
        UnityEngine.Object.FindObjectOfType<CameraComponent>().CameraTarget.Value = Wake<CameraTarget>(View(CameraTargetTag.Cleaning).gameObject);
        // Sixty-one frames are enough for the one-second move, and the next line checks the camera
        // is Idle.
        EngineHost.Run(61);
        Assert.Equal(CameraState.Idle, UnityEngine.Object.FindObjectOfType<CameraComponent>().State.Value);
    }

    /// <summary>
    /// The tool's entity holds the prefab, whose OvenTool carries the type that a chosen copy
    /// reports.
    /// </summary>
    static StageToggle OvenToolToggle(OvenToolType type)
    {
        var tool = Asleep(type + "Tool", typeof(OvenToolComponent), typeof(StageToggle));
        var prefab = Prefab(type.ToString(), typeof(OvenTool));
        prefab.GetComponent<OvenTool>().Type = type;
        tool.GetComponent<OvenToolComponent>().ToolPrefab = prefab;
        return Wake<StageToggle>(tool);
    }

    [Fact]
    public void AfterTheCleaningViewTheOvenPutsItsToolBackWhenAnotherIsChosen()
    {
        (StageToggle plate, StageToggle grill) tools = default;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The oven, both tool toggles and the recipe scenes are all built inside Compose.
            Oven();
            tools = (OvenToolToggle(OvenToolType.Plate), OvenToolToggle(OvenToolType.Grill));
            RecipeScenes();
        });
        // Setting RecipeStartedAndFaded to a woken recipe entity starts the recipe; the taps come
        // only after it.
        GameStart.SystemOf<StreamSystem>().RecipeStartedAndFaded.Value = Wake<EntityBehaviour>(Asleep("Recipe", typeof(RecipeTagComponent))).Entity;
        // Collects every OvenToolChangedEvent from here on.
        var changed = Published<OvenToolChangedEvent>();
        Tap(tools.plate);
        // The plate copy is found under the OvenSystem's own transform.
        var plate = GameStart.SystemOf<OvenSystem>().GetComponentInChildren<OvenTool>();
        Assert.Equal(OvenToolType.Plate, plate.Type);

        SettleOnTheCleaningView();
        // The list is cleared so that only the events of the grill tap are checked.
        changed.Clear();
        Tap(tools.grill);
        // After the cleaning view the grill tap hides the plate copy and publishes only a change
        // to None, with no change to Grill.
        Assert.False(plate.gameObject.activeSelf);
        Assert.Equal(new[] { OvenToolType.None }, changed.Select(e => e.Type));
    }

    [Fact]
    public void APizzaBakesInAnOvenSwitchedOn()
    {
        OvenComponent oven = null;
        PizzaComponent pizza = null;
        Animator cheese = null;
        // The sauce mesh has one vertex, colored (1, 0.8, 0.6, 1); baking is expected to lower its
        // blue to 0.45.
        var sauceMesh = new Mesh { vertices = new Vector3[1], colors = new[] { new Color(1, 0.8f, 0.6f, 1) } };
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            oven = Oven();
            var margherita = Asleep("Margherita", typeof(PizzaComponent));
            pizza = margherita.GetComponent<PizzaComponent>();
            // The pizza is set to GoIntoOven before it wakes.
            pizza.State.Value = PizzaState.GoIntoOven;
            pizza.PizzaDough = new GameObject("Dough").AddComponent<DoughComponent>();
            pizza.PizzaSauce = new GameObject("Sauce").AddComponent<PizzaSauceComponent>();
            pizza.PizzaSauce.gameObject.AddComponent<MeshFilter>().sharedMesh = sauceMesh;
            cheese = new GameObject("Mozzarella").AddComponent<Animator>();
            // The mozzarella's Animator sits under the sauce, and its Melt parameter is what the
            // test reads.
            cheese.transform.SetParent(pizza.PizzaSauce.transform);
            Wake<PizzaComponent>(margherita);
        });
        // One frame passes before the oven is switched on.
        EngineHost.Step();
        oven.GetComponent<StageToggle>().IsOn = true;
        // Melt is still false after 120 frames.
        EngineHost.Run(120);
        Assert.False(cheese.GetBool(AnimatorParameters.Melt));
        // After 570 frames in all, Melt is true and the dough's UpBoneWeight is 0.
        EngineHost.Run(450);
        Assert.True(cheese.GetBool(AnimatorParameters.Melt));
        Assert.Equal(0f, pizza.PizzaDough.UpBoneWeight.Value);
        Assert.Equal(0.45f, pizza.PizzaSauce.GetComponent<MeshFilter>().mesh.colors[0].b, 4);
    }

    // A stove as the kitchen holds it, its knob the touch area, and the camera settled on it.
    static StoveComponent Stove()
    {
        // The stove is composed here, its knob being the only touch area.
        StoveComponent stove = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            CameraAndView(CameraTargetTag.Stove);
            var entity = Asleep("Stove", typeof(InteractableComponent), typeof(StoveComponent), typeof(ViewComponent), typeof(Animator));
            stove = entity.GetComponent<StoveComponent>();
            stove.Button = new GameObject("Knob").transform;
            stove.Light = new GameObject("Light").AddComponent<MeshRenderer>().transform;
            stove.LightMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
            // With maxHeat 3 and TuningAngle 90, the tests expect heat 1 to put the knob at 90
            // degrees.
            stove.maxHeat = 3;
            stove.TuningAngle = 90;
            entity.GetComponent<InteractableComponent>().TouchAreas = new[] { stove.Button };
            entity.GetComponent<ViewComponent>().Transforms.Add(entity.transform);
            Wake<StoveComponent>(entity);
        });
        // Sixty-one frames let the camera finish its one-second move before the caller acts.
        EngineHost.Run(61);
        return stove;
    }

    [Fact]
    public void TappingTheStoveKnobStepsTheHeatInThirdsAndWrapsToOff()
    {
        var stove = Stove();

        // After a click the heat is still 0 five frames on.
        Click(stove.Button);
        EngineHost.Run(5);
        Assert.Equal(0f, stove.stoveHeat.Value);
        // On the sixth frame the heat is 1, the knob at 90 degrees and the light on the first
        // material.
        EngineHost.Step();
        Assert.Equal(1f, stove.stoveHeat.Value);
        Assert.Equal(90f, stove.Button.localEulerAngles.y, 3);
        Assert.Same(stove.LightMaterials[0], stove.Light.GetComponent<MeshRenderer>().sharedMaterial);

        // From the top heat of 3, a click wraps to 0 within six frames and the light shows the
        // second material.
        stove.stoveHeat.Value = 3;
        Click(stove.Button);
        EngineHost.Run(6);
        Assert.Equal(0f, stove.stoveHeat.Value);
        Assert.Same(stove.LightMaterials[1], stove.Light.GetComponent<MeshRenderer>().sharedMaterial);
    }

    [Fact]
    public void DraggingTheStoveKnobClockwisePastItsTuningAngleStepsTheHeat()
    {
        var stove = Stove();
        // The knob's screen point, taken through the only camera in the scene, is the centre the
        // drag offsets are measured from.
        var knob = (Vector2)UnityEngine.Object.FindObjectOfType<Camera>().WorldToScreenPoint(stove.Button.position);
        void Drag(Vector2 from, Vector2 to)
        {
            // A drag is a pointer down at one offset and a pointer up at another, followed by
            // seven frames for the change to land.
            Send(stove.Button.gameObject, ExecuteEvents.pointerDownHandler, new PointerEventData(null) { position = knob + from });
            Send(stove.Button.gameObject, ExecuteEvents.pointerUpHandler, new PointerEventData(null) { position = knob + to });
            EngineHost.Run(7);
        }

        // From right of the knob round to below it: clockwise, 96 degrees.
        Drag(new Vector2(100, 0), new Vector2(-10, -100));
        // From (100, 0) at 0 degrees to (-10, -100) at atan2(-100, -10), about -96 degrees, the
        // turn passes the 90-degree TuningAngle: one step, to heat 1.
        Assert.Equal(1f, stove.stoveHeat.Value);
        Assert.Equal(90f, stove.Button.localEulerAngles.y, 3);

        // The same turn back is counter-clockwise and leaves the heat as it is.
        Drag(new Vector2(-10, -100), new Vector2(100, 0));
        // The reverse turn, counter-clockwise, keeps heat 1.
        Assert.Equal(1f, stove.stoveHeat.Value);
    }

    // A blender as the kitchen holds it, with its speed-2 button and the camera looking at it.
    static (BlenderComponent blender, StageToggle button) Blender()
    {
        // The camera looks at the Blender view from the start.
        CameraAndView(CameraTargetTag.Blender);
        var entity = Asleep("Blender", typeof(BlenderComponent), typeof(StageToggle), typeof(Animator));
        var blender = entity.GetComponent<BlenderComponent>();
        // The liquid renderer and the OnLight material get null-shader materials.
        blender.liquidRenderer = new GameObject("Liquid").AddComponent<SkinnedMeshRenderer>();
        blender.liquidRenderer.sharedMaterial = new Material((Shader)null);
        blender.OnLight = new Material((Shader)null);
        // The blender's absorb area is a bowl under it.
        Bowl("Absorb", entity.transform);
        // The speed-2 button is its own entity with its own StageToggle.
        var button = Asleep("Button", typeof(BlenderButtonComponent), typeof(StageToggle));
        button.GetComponent<BlenderButtonComponent>().Speed = 2;
        return (Wake<BlenderComponent>(entity), Wake<StageToggle>(button));
    }

    // Apple pieces dropped in from outside: 800 to blend.
    static void DropAnAppleIn()
    {
        // The apple is an OutsideFoodComponent whose prefab has FoodType Apple; publishing
        // OutsideFoodComponentAdd for it is how it goes in.
        var apple = new GameObject("Apple").AddComponent<OutsideFoodComponent>();
        apple.Prefab = new GameObject("ApplePrefab");
        apple.Prefab.AddComponent<FoodTypeComponent>().Type = FoodType.Apple;
        Publish(new OutsideFoodComponentAdd(apple));
    }

    [Fact]
    public void ABlenderAtPowerFillsToItsTargetThenSlowsDownAndCompletes()
    {
        (BlenderComponent blender, StageToggle button) kitchen = default;
        GameStart.Compose(StartTests.DataFolder(), _ => kitchen = Blender());
        var completed = new List<float>();
        // Collects the capacity of each BlendCompleted.
        Events.OnEvent<BlendCompleted>().Subscribe(e => completed.Add(e.Capacity));
        DropAnAppleIn();
        // Adding the apple opens the blender.
        Assert.True(kitchen.blender.IsOpen.Value);

        // A press starts it only with something absorbed; the stage's switch starts it at the button's speed.
        Tap(kitchen.button);
        // Nothing lies in the absorb area yet, so the press leaves the button off.
        Assert.False(kitchen.button.IsOn);
        // Switching the toggle directly gives Power 2, the button's speed.
        kitchen.button.IsOn = true;
        Assert.Equal(2f, kitchen.blender.Power.Value);
        // In 48 frames the capacity reaches the apple's 800 and Percent 1, with no completion yet.
        EngineHost.Run(48);
        Assert.Equal(800f, kitchen.blender.CurrentCapacity.Value);
        Assert.Equal(1f, kitchen.blender.Percent.Value);
        Assert.Empty(completed);
        // Sixty-one more frames slow it down and publish one completion at 800, and the button is
        // then off.
        EngineHost.Run(61);
        Assert.Equal(new[] { 800f }, completed);
        Assert.False(kitchen.button.IsOn);
    }

    [Fact]
    public void ABlenderPressedBeforeAnyBladeIsChosenStillBlendsWhatFellIntoIt()
    {
        (BlenderComponent blender, StageToggle button) kitchen = default;
        GameStart.Compose(StartTests.DataFolder(), _ => kitchen = Blender());
        DropAnAppleIn();
        // A slice of it falls into the blender's absorb area.
        var slice = Food("AppleSlice", new Vector3(0, 0.05f, 0));
        // Volume 10 of a StartingVolume of 10: a whole slice.
        slice.gameObject.AddComponent<SliceComponent>().StartingVolume = 10;
        slice.GetComponent<SliceComponent>().Volume.Value = 10;
        slice.gameObject.AddComponent<VolumeComponent>();
        slice.gameObject.AddComponent<ColorComponent>();
        // After one frame the slice is sent into the trigger of the AbsorbComponent found under
        // the blender.
        EngineHost.Step();
        EngineHost.SendTrigger("OnTriggerEnter", kitchen.blender.GetComponentInChildren<AbsorbComponent>().GetComponent<Collider>(), slice);

        // With something absorbed, the same press now turns the button on.
        Tap(kitchen.button);
        Assert.True(kitchen.button.IsOn);
        // The blending reaches the same 800 and Percent 1 in 48 frames as in the powered test.
        EngineHost.Run(48);
        Assert.Equal(800f, kitchen.blender.CurrentCapacity.Value);
        Assert.Equal(1f, kitchen.blender.Percent.Value);
    }

    [Fact]
    public void FoodDroppedInWhileTheCameraComesBackToTheBlenderStaysThereOnceItArrives()
    {
        (BlenderComponent blender, StageToggle button) kitchen = default;
        CameraTarget table = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            kitchen = Blender();
            // The mush entity, with its DragComponent, is part of the blender station here.
            Wake<BlenderMushComponent>(Asleep("Mush", typeof(BlenderMushComponent), typeof(DragComponent)));
            // The table view is woken now and used later as the place the camera leaves to.
            table = Wake<CameraTarget>(View(CameraTargetTag.Table).gameObject);
        });
        var camera = UnityEngine.Object.FindObjectOfType<CameraComponent>();
        // The blender view the camera starts on is kept, to come back to it.
        var blenderView = camera.CameraTarget.Value;
        // Sixty-five frames let the first one-second move end.
        EngineHost.Run(65);

        // Off to the table and back; the apple goes in while the camera is still on its way.
        camera.CameraTarget.Value = table;
        // Once the camera is at the table, the blender is closed.
        EngineHost.Run(65);
        Assert.False(kitchen.blender.IsOpen.Value);
        // The apple goes in right after the camera is turned back, while it is still moving.
        camera.CameraTarget.Value = blenderView;
        DropAnAppleIn();
        // Sixty-five frames later the camera is Idle at the blender, which is open with 800 to
        // blend.
        EngineHost.Run(65);
        Assert.Equal(CameraState.Idle, camera.State.Value);
        Assert.True(kitchen.blender.IsOpen.Value);
        Assert.Equal(800f, kitchen.blender.TargetCapacity);
    }

    [Fact]
    public void TappingTheBlendersLidOpensItWithTheOpenSoundAndClosesItWithTheCloseSoundAfterItsDelay()
    {
        BlenderLidComponent lid = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // LidCloseDelay is set on the system inside Compose, before the blender and lid are
            // built.
            GameStart.SystemOf<BlenderAudioSystem>().LidCloseDelay = 0.5f;
            Blender();
            var entity = Asleep("Lid", typeof(BlenderLidComponent), typeof(DragComponent), typeof(MeshRenderer));
            entity.GetComponent<BlenderLidComponent>().Lid = new GameObject("LooseLid");
            lid = Wake<BlenderLidComponent>(entity);
        });
        // Collects every AudioEvent from here on.
        var sounds = Published<AudioEvent>();
        // The first click opens the lid and plays the open sound at once.
        Click(lid);
        Assert.Equal(new[] { "blender/lid/open" }, sounds.ConvertAll(e => e.EventName));
        // The second click closes it: after 29 frames only the open sound is there.
        Click(lid);
        EngineHost.Run(29);
        Assert.Single(sounds);
        // The thirtieth frame, the 0.5 s delay by this count, adds the close sound.
        EngineHost.Step();
        Assert.Equal(new[] { "blender/lid/open", "blender/lid/close" }, sounds.ConvertAll(e => e.EventName));
    }

    [Fact]
    public void ABlenderOverflowsPastItsSpeedsThresholdAndSpraysForTwoSeconds()
    {
        (BlenderComponent blender, StageToggle button) kitchen = default;
        // Four sprays, each with a ParticleColorComponent, are the blender's overflow particles.
        var sprays = new GameObject[4];
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            kitchen = Blender();
            kitchen.blender.maxCapacity = 1000;
            var vfx = Asleep("BlenderVFX", typeof(BlenderVFXComponent));
            for (var i = 0; i < sprays.Length; i++) sprays[i] = new GameObject("Spray" + i, typeof(ParticleColorComponent));
            vfx.GetComponent<BlenderVFXComponent>().overflowParticles = sprays;
            Wake<BlenderVFXComponent>(vfx);
        });
        // After one frame none of them is active.
        EngineHost.Step();
        Assert.DoesNotContain(sprays, spray => spray.activeSelf);

        // At speed 2 the threshold is 1000 - 200 * 2 = 600: 700 spills 100 through the second spray.
        kitchen.blender.TargetCapacity = 800;
        // Speed is set before the capacity, so the 700 is measured against the speed-2 threshold
        // of 600: it is cut back to 600 and the 100 spilled takes TargetCapacity from 800 to 700.
        kitchen.blender.Speed.Value = 2;
        kitchen.blender.CurrentCapacity.Value = 700;
        Assert.Equal(600f, kitchen.blender.CurrentCapacity.Value);
        Assert.Equal(700f, kitchen.blender.TargetCapacity);
        Assert.True(sprays[1].activeSelf);
        // Speed 0 stops the spilling; the spray stays on for 119 frames.
        kitchen.blender.Speed.Value = 0;
        EngineHost.Run(119);
        Assert.True(sprays[1].activeSelf);
        // It is off on the 120th frame, two seconds by this count.
        EngineHost.Step();
        Assert.False(sprays[1].activeSelf);
    }

    [Fact]
    public void TappingTheDeepFryersGripLowersTheBasketIntoTheOilInHalfASecond()
    {
        DeepFryerComponent fryer = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The fryer's pot sits 0.2 below the entity, and the basket starts at the entity's
            // origin, with a BoxCollider as its bottom.
            var entity = Asleep("DeepFryer", typeof(HeaterComponent), typeof(DeepFryerComponent));
            fryer = entity.GetComponent<DeepFryerComponent>();
            fryer.Pot = new GameObject("Pot").transform;
            fryer.Basket = new GameObject("Basket").transform;
            fryer.Grip = new GameObject("Grip").transform;
            fryer.BasketBottom = fryer.Basket.gameObject.AddComponent<BoxCollider>();
            fryer.Pot.SetParent(entity.transform);
            fryer.Basket.SetParent(entity.transform);
            fryer.Pot.localPosition = new Vector3(0, -0.2f, 0);
            // The low friction material is set on the system, and the last assert expects the
            // basket bottom to wear it.
            GameStart.SystemOf<DeepFryerSystem>().LowFrictionMaterial = new PhysicMaterial();
            Wake<DeepFryerComponent>(entity);
        });
        // After the tap, 15 frames leave the basket partway down, between -0.19 and -0.01.
        Tap(fryer.Grip);
        EngineHost.Run(15);
        Assert.InRange(fryer.Basket.localPosition.y, -0.19f, -0.01f);
        // Thirty frames put it at the pot's -0.2, with the low friction material on its bottom.
        EngineHost.Run(15);
        Assert.Equal(-0.2f, fryer.Basket.localPosition.y, 5);
        Assert.Same(GameStart.SystemOf<DeepFryerSystem>().LowFrictionMaterial, fryer.BasketBottom.material);
    }

    // A plate as the kitchen holds it: the plate, its container's absorb area and its add-dish spot.
    static (AbsorbComponent absorb, AddDishComponent addDish) Plate(string name)
    {
        // The plate is a toggle; its Container child holds the bowl-shaped absorb area and the
        // AddDish spot, whose Container points at that absorb area.
        var plate = Toggle(name).transform;
        var container = new GameObject("Container").transform;
        container.SetParent(plate);
        var absorb = Bowl("Absorb", container);
        var addDish = Wake<AddDishComponent>(Asleep("AddDish", container, typeof(AddDishComponent), typeof(StageToggle)));
        addDish.Container.Value = absorb.transform;
        return (absorb, addDish);
    }

    /// <summary>
    /// A loaf with a FullBread child object; woken it goes into the scene, left asleep it serves as
    /// a prefab in BreadPrefabs.
    /// </summary>
    static GameObject Bread(string name, bool woken)
    {
        var bread = Asleep(name, typeof(BreadComponent));
        bread.GetComponent<BreadComponent>().FullBread = new GameObject("Full");
        return woken ? Wake<BreadComponent>(bread).gameObject : bread;
    }

    [Fact]
    public void TheChosenBreadMovesToTheCuttingSpotAndOnlyThenArmsTheBreadKnife()
    {
        KnifeComponent knife = null;
        CameraTarget view = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            view = CameraAndView(CameraTargetTag.Slice).view;
            Plate("SandwichPlate");
            knife = Wake<KnifeComponent>(Asleep("Knife", typeof(KnifeComponent)));
            // The woken baguette is already selected.
            Bread("Baguette", true).GetComponent<BreadComponent>().IsSelected.Value = true;
            var sandwiches = GameStart.SystemOf<SandwichSystem>();
            sandwiches.BreadPrefabs = new[] { Bread("Baguette", false) };
            // The cutting spot stands at (0.5, 1, 0).
            sandwiches.CuttingTarget = new GameObject("CuttingSpot").transform;
            sandwiches.CuttingTarget.position = new Vector3(0.5f, 1, 0);
        });
        var armed = 0;
        // Counts each time the knife's type becomes BreadKnife.
        knife.Type.Where(type => type == KnifeType.BreadKnife).Subscribe(_ => armed++);
        EngineHost.Step();
        // Sandwich progress at Step1, Stage2 makes a copy under SandwichSystem's transform; its
        // first child is that copy.
        Progress(RecipeType.Sandwich, Step.Step1, Stage.Stage2, view);
        var copy = GameStart.SystemOf<SandwichSystem>().transform.GetChild(0);
        // After 59 frames the knife is not yet armed.
        EngineHost.Run(59);
        Assert.Equal(0, armed);
        // After 120 frames the copy stands at the cutting spot and the knife has turned into the
        // bread knife once.
        EngineHost.Run(61);
        Assert.Equal(new Vector3(0.5f, 1, 0), copy.position);
        Assert.Equal(1, armed);
    }

    [Fact]
    public void TappingTheBreadKnifesBoardShowsTheChefsBoardAndAnnouncesTheBreadKnife()
    {
        // Builds a cutting board of the given knife type, woken at once.
        static CuttingBoardComponent Board(KnifeType type)
        {
            var board = Asleep(type + "Board", typeof(CuttingBoardComponent), typeof(DragComponent), typeof(StageToggle));
            board.GetComponent<CuttingBoardComponent>().Type = type;
            return Wake<CuttingBoardComponent>(board);
        }
        CuttingBoardComponent bread = null, chefs = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            CameraAndView(CameraTargetTag.Slice);
            // The knife carries its own StageToggle here.
            Wake<KnifeComponent>(Asleep("Knife", typeof(KnifeComponent), typeof(StageToggle)));
            bread = Board(KnifeType.BreadKnife);
            chefs = Board(KnifeType.ChefsKnife);
        });
        var changes = Published<KnifeChangedEvent>();
        // Clicking the bread knife's board publishes BreadKnife as the latest change, switches the
        // chef's board on and the bread board off.
        Click(bread);
        Assert.Equal(KnifeType.BreadKnife, changes.Last().Type);
        Assert.True(chefs.GetComponent<StageToggle>().IsOn);
        Assert.False(bread.GetComponent<StageToggle>().IsOn);
    }

    [Fact]
    public void AddingToTheDishTakesInWhatThePlateHoldsAndDropsTheRestAtItsAnchor()
    {
        (AbsorbComponent absorb, AddDishComponent addDish) plate = default;
        DishComponent dish = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            plate = Plate("Plate");
            // The target is a tray, and the input anchor is its own transform, placed at (0, 1,
            // 0).
            plate.addDish.Target.Value = new GameObject("Tray").transform;
            plate.addDish.InputAnchor = new GameObject("Anchor").AddComponent<InputAnchorComponent>();
            plate.addDish.InputAnchor.InputAnchor = plate.addDish.InputAnchor.transform;
            plate.addDish.InputAnchor.transform.position = new Vector3(0, 1, 0);
            dish = Wake<DishComponent>(Asleep("Dish", typeof(DishComponent)));
        });
        // The tomato will enter the plate's absorb area by trigger; the meatballs are already an
        // ingredient of the dish.
        var tomato = Food("Tomato", new Vector3(0, 0.05f, 0));
        var meatballs = new GameObject("Meatballs").transform;
        dish.Ingredients.Add(meatballs);
        EngineHost.Step();
        EngineHost.SendTrigger("OnTriggerEnter", plate.absorb.GetComponent<Collider>(), tomato);
        Transform[] added = null;
        Events.OnEvent<AddToDishEvent>().Subscribe(e => added = e.Ingredients);

        var toggle = plate.addDish.GetComponent<StageToggle>();
        // Switching AddDish on moves the dish under the tray, and the meatballs under the absorb
        // area at the anchor's position.
        toggle.IsOn = true;
        Assert.Same(plate.addDish.Target.Value, dish.transform.parent);
        Assert.Same(plate.absorb.transform, meatballs.parent);
        Assert.Equal(new Vector3(0, 1, 0), meatballs.position);
        // The event lists the dish's ingredient first, then the absorbed tomato.
        Assert.Equal(new[] { meatballs, tomato.transform }, added);
        // The next frame switches the toggle off.
        EngineHost.Step();
        Assert.False(toggle.IsOn);
    }

    // The recipe's progress as the stage navigation publishes it, the camera settled on the view.
    static void Progress(RecipeType recipe, Step step, Stage stage, CameraTarget view) =>
        Publish(new StageNavigationEvent(new StepStage(step, stage), recipe, CameraState.Idle, view, view.Type));

    [Fact]
    public void PastaIsMadeAtTheStartOfTheRecipeAndMadeAnewAfterTheLastWasServedAndGone()
    {
        CameraTarget view = null;
        StoveUserComponent stoveUser = null;
        HeaterComponent pot = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            view = CameraAndView(CameraTargetTag.Stove).view;
            // The stove user is awake before the pot, which is woken as a boil heater.
            stoveUser = Wake<StoveUserComponent>(Asleep("StoveUser", typeof(StoveUserComponent)));
            pot = Asleep("Pot", typeof(HeaterComponent)).GetComponent<HeaterComponent>();
            pot.HeatType.Value = HeatType.Boil;
            Wake<HeaterComponent>(pot.gameObject);
            GameStart.SystemOf<PastaSystem>().PastaPrefab = Prefab("Spaghetti", typeof(PastaComponent));
            GameStart.SystemOf<PastaSystem>().PastaSaucePrefab = Prefab("Sauce", typeof(PastaSauceComponent));
        });
        var pastas = GameStart.SystemOf<PastaSystem>().transform;
        // Step1 makes raw spaghetti from PastaPrefab under PastaSystem and gives the boil pot to
        // the stove user.
        Progress(RecipeType.Pasta, Step.Step1, Stage.Stage1, view);
        var spaghetti = pastas.GetComponentInChildren<PastaComponent>();
        Assert.Equal(PastaState.Raw, spaghetti.State.Value);
        Assert.Same(pot, stoveUser.CurrentHeater.Value);

        // At Step4 the spaghetti is hidden, standing for a dish served and gone.
        Progress(RecipeType.Pasta, Step.Step4, Stage.Stage1, view);
        spaghetti.gameObject.SetActive(false);
        EngineHost.Step();
        EngineHost.Step();
        // Two frames later it is destroyed, by Unity's overloaded ==.
        Assert.True(spaghetti == null);
        // Back at Step1 new raw spaghetti is made.
        Progress(RecipeType.Pasta, Step.Step1, Stage.Stage1, view);
        Assert.Equal(PastaState.Raw, pastas.GetComponentInChildren<PastaComponent>().State.Value);
    }

    // The recipe's station scenes and the outside ingredient holder, which a recipe's start needs.
    static void RecipeScenes()
    {
        var scenes = GameStart.SystemOf<RecipeSceneDependencyLoadingSystem>();
        // Every setup field points at the same MultiSceneSetup asset, and its Setups is an empty
        // array.
        scenes.RecipeCoreSetup = scenes.FridgeSetup = scenes.StoveSetup = scenes.OvenSetup = scenes.BBQSetup = scenes.CuttingBoardSetup = ScriptableObject.CreateInstance<MultiSceneSetup>();
        scenes.RecipeCoreSetup.Setups = new Utilities.SceneSetup[0];
        // DragOutsideSystem's ingredientPrefab gets an empty GameObject through Set, which names
        // the member as a string.
        Set(GameStart.SystemOf<DragOutsideSystem>(), "ingredientPrefab", new GameObject("Ingredient"));
    }

    [Fact]
    public void ThePastaBoxShakenOpenOverThePotPoursPiecesIntoIt()
    {
        PastaPackageComponent box = null;
        Collider water = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            RecipeScenes();
            // An empty pot collider on the Kitchenware layer.
            new GameObject("Pot", typeof(BoxCollider)).layer = LayerMask.NameToLayer("Kitchenware");
            // The water's BoxCollider is the collider the poured piece is later sent into.
            water = new GameObject("Water", typeof(PotWaterComponent), typeof(BoxCollider)).GetComponent<Collider>();
            var penne = Prefab("Penne", typeof(Rigidbody), typeof(BoxCollider), typeof(TransformDataComponent), typeof(BuoyancyComponent),
                typeof(ViewComponent), typeof(GravityScaleComponent), typeof(HeatableComponent));
            // The penne's view lists its own transform.
            penne.GetComponent<ViewComponent>().Transforms.Add(penne.transform);
            box = Prefab("PastaBox", typeof(PastaPackageComponent)).GetComponent<PastaPackageComponent>();
            box.Pasta = penne;
            box.ClosedModel = new GameObject("Closed").transform;
            box.OpenedModel = new GameObject("Opened").transform;
            // Three pieces, 0.1 s apart, the range's two ends being equal.
            box.SpawnNum = 3;
            box.SpawnInterval = new RangedFloat(0.1f, 0.1f);
        });
        // The pasta recipe (a tag's first value) starts.
        GameStart.SystemOf<StreamSystem>().RecipeStartedAndFaded.Value = Wake<EntityBehaviour>(Asleep("Recipe", typeof(RecipeTagComponent))).Entity;
        // The recipe's scene brings the box's selector; the player drags the box 1 above the pot.
        var drag = Entity("PastaSelector", go =>
        {
            // The selector is built through Entity, its package and touch object set in the
            // callback.
            go.GetComponent<PastaSelectorComponent>().PastaPackage = box.gameObject;
            go.GetComponent<DragComponent>().TouchObject = new GameObject("Touch");
            // The touch object stands 1 above the origin.
            go.GetComponent<DragComponent>().TouchObject.transform.position = Vector3.up;
        }, typeof(PastaSelectorComponent), typeof(DragComponent)).GetComponent<DragComponent>();
        // The spawner's pieces, inactive ones included, already number MaxCount.
        var spawner = GameStart.SystemOf<SpawnPastaSystem>();
        var pieces = spawner.GetComponentsInChildren<Rigidbody>(true);
        Assert.Equal(spawner.MaxCount, pieces.Length);
        // Dragging picks the package up as the selector's CurrentPackage.
        drag.Dragging.Value = true;
        var package = drag.GetComponent<PastaSelectorComponent>().CurrentPackage.Value;
        EngineHost.Run(30); // it tips over the pot in 0.4 s and opens
        // Thirty frames later it has tipped and is open.
        Assert.True(package.IsOpened.Value);

        // Three shakes: each quick move that slows down the next frame is one.
        foreach (var x in new[] { 0.2f, 0.25f, 0.05f, 0f, 0.2f, 0.25f })
        {
            // Each position is set on the drag target and followed by one frame.
            drag.Target.Value.transform.position = new Vector3(x, 0, 0);
            EngineHost.Step();
        }
        // Ten frames later one piece is active, at the package's position and no longer kinematic.
        EngineHost.Run(10);
        var poured = pieces.Where(piece => piece.gameObject.activeSelf).ToList();
        Assert.Single(poured);
        Assert.Equal(package.transform.position, poured[0].position);
        Assert.False(poured[0].isKinematic);

        // It falls into the pot's water: two seconds after it left the box, it counts as poured.
        EngineHost.SendTrigger("OnTriggerEnter", poured[0].GetComponent<Collider>(), water);
        // 120 frames after the trigger the spawner's count is one below MaxCount.
        EngineHost.Run(120);
        Assert.Equal(spawner.MaxCount - 1, spawner.Count.Value);
    }

    [Fact]
    public void APastaBoxWhoseSelectorIsThereBeforeTheRecipeStartsIsPickedUpByTheDrag()
    {
        GameObject box = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            RecipeScenes();
            // A box whose penne has only a TransformDataComponent.
            box = Prefab("PastaBox", typeof(PastaPackageComponent));
            box.GetComponent<PastaPackageComponent>().Pasta = Prefab("Penne", typeof(TransformDataComponent));
        });
        // The stove's scene, still loaded from an earlier recipe, already holds the box's selector.
        var drag = Entity("PastaSelector", go =>
        {
            // The selector exists before the recipe starts.
            go.GetComponent<PastaSelectorComponent>().PastaPackage = box;
            go.GetComponent<DragComponent>().TouchObject = new GameObject("Touch");
        }, typeof(PastaSelectorComponent), typeof(DragComponent)).GetComponent<DragComponent>();
        // The recipe starts only after the selector exists.
        GameStart.SystemOf<StreamSystem>().RecipeStartedAndFaded.Value = Wake<EntityBehaviour>(Asleep("Recipe", typeof(RecipeTagComponent))).Entity;
        drag.Dragging.Value = true;
        // Dragging still finds a target and sets the selector's current package.
        Assert.True(drag.Target.Value != null);
        Assert.True(drag.GetComponent<PastaSelectorComponent>().CurrentPackage.Value != null);
    }

    [Fact]
    public void TheWokIsMadeOnceTheRecipeLeavesItsFirstStepAndFollowsItsStagesToTheCondiments()
    {
        CameraTarget view = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            view = CameraAndView(CameraTargetTag.Stove).view;
            GameStart.SystemOf<WokSystem>().WokPrefab = Prefab("Wok", typeof(WokComponent));
            GameStart.SystemOf<WokSystem>().WokCurryPrefab = Prefab("Curry", typeof(CurryComponent));
        });
        var woks = GameStart.SystemOf<WokSystem>().transform;
        // At Step1 no wok exists yet.
        Progress(RecipeType.Wok, Step.Step1, Stage.Stage1, view);
        Assert.Equal(0, woks.childCount);
        // Step2 makes a raw wok with its curry as a child.
        Progress(RecipeType.Wok, Step.Step2, Stage.Stage1, view);
        var wok = woks.GetComponentInChildren<WokComponent>();
        Assert.Equal(WokState.Raw, wok.State.Value);
        Assert.Same(wok.transform, wok.Curry.transform.parent);
        // Stage2 of Step3 is ingredients added, Stage3 is the move to the plate, Step4 is
        // condiments added.
        Progress(RecipeType.Wok, Step.Step3, Stage.Stage2, view);
        Assert.Equal(WokState.AddedIngredients, wok.State.Value);
        Progress(RecipeType.Wok, Step.Step3, Stage.Stage3, view);
        Assert.Equal(WokState.MoveToPlate, wok.State.Value);
        Progress(RecipeType.Wok, Step.Step4, Stage.Stage1, view);
        Assert.Equal(WokState.AddedCondiments, wok.State.Value);
    }

    [Fact]
    public void TheCondimentsBoxOpensWithItsToggleAndClosesWhenTheCameraSettles()
    {
        StageToggle box = null;
        CameraTarget view = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            view = CameraAndView(CameraTargetTag.Stove).view;
            box = Wake<StageToggle>(Asleep("CondimentsBox", typeof(StageToggle), typeof(Animator)));
        });
        // Switching the box on opens its Animator's IsOpen at once.
        box.IsOn = true;
        Assert.True(box.GetComponent<Animator>().GetBool(AnimatorParameters.IsOpen));
        // Progress at Step4 with the camera Idle switches the box off and closes it.
        Progress(RecipeType.None, Step.Step4, Stage.Stage1, view);
        Assert.False(box.IsOn);
        Assert.False(box.GetComponent<Animator>().GetBool(AnimatorParameters.IsOpen));
    }

    [Fact]
    public void TheChosenLettuceIsSwappedForAFreshHeadAndTheBowlTakesLeavesOneAndAHalfSecondsLater()
    {
        CameraTarget view = null;
        GameObject romaine = null;
        StageToggle absorb = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            view = CameraAndView(CameraTargetTag.Slice).view;
            // The bowl's StageToggle is the switch the test watches.
            absorb = Plate("Bowl").absorb.GetComponent<StageToggle>();
            // The chosen romaine and the prefab share the same parts.
            var parts = new[] { typeof(LettuceComponent), typeof(ViewComponent), typeof(InteractableComponent) };
            romaine = Asleep("Romaine", parts);
            romaine.GetComponent<LettuceComponent>().IsSelected.Value = true;
            Wake<LettuceComponent>(romaine);
            GameStart.SystemOf<SaladSystem>().LettucePrefabs = new[] { Prefab("Romaine", parts) };
            GameStart.SystemOf<SaladSystem>().LettuceParent = new GameObject("Board").transform;
        });
        // Salad progress at Step1, Stage2 puts a fresh, selected head under LettuceParent, hides
        // the old one and leaves the bowl off.
        Progress(RecipeType.Salad, Step.Step1, Stage.Stage2, view);
        var fresh = GameStart.SystemOf<SaladSystem>().LettuceParent.GetComponentInChildren<LettuceComponent>();
        Assert.True(fresh.IsSelected.Value);
        Assert.False(romaine.activeSelf);
        Assert.False(absorb.IsOn);
        // After 89 frames the bowl is still off.
        EngineHost.Run(89);
        Assert.False(absorb.IsOn);
        // The ninetieth frame, 1.5 s by this count, switches it on.
        EngineHost.Step();
        Assert.True(absorb.IsOn);
    }

    [Fact]
    public void TheLastLeafPulledFromALettuceFallsIntoTheBowlAndOnlyThenIsTheHeadGone()
    {
        CameraTarget view = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            view = CameraAndView(CameraTargetTag.Slice).view;
            var addDish = Plate("Bowl").addDish;
            addDish.InputAnchor = new GameObject("Anchor").AddComponent<InputAnchorComponent>();
            addDish.InputAnchor.InputAnchor = addDish.InputAnchor.transform;
            // The anchor stands at (5, 2, 20), and the leaf below at (0, 2, 20).
            addDish.InputAnchor.transform.position = new Vector3(5, 2, 20);
            var parts = new[] { typeof(LettuceComponent), typeof(ViewComponent), typeof(InteractableComponent) };
            var romaine = Asleep("Romaine", parts);
            romaine.GetComponent<LettuceComponent>().IsSelected.Value = true;
            Wake<LettuceComponent>(romaine);
            // The head's one leaf holds one piece, kinematic until it reaches the bowl.
            var prefab = Prefab("Romaine", parts);
            // The prefab's one leaf is a child of the prefab, and the copy's leaf is found through
            // its Leaves list.
            var leaf = new GameObject("Leaf").transform;
            leaf.SetParent(prefab.transform);
            leaf.position = new Vector3(0, 2, 20);
            var piece = new GameObject("Piece", typeof(Rigidbody), typeof(MeshFilter));
            piece.transform.SetParent(leaf, false);
            piece.GetComponent<Rigidbody>().isKinematic = true;
            // A 10 cm box mesh on the piece.
            piece.GetComponent<MeshFilter>().sharedMesh = BoxMesh(Vector3.one * 0.1f);
            prefab.GetComponent<LettuceComponent>().Leaves = new List<Transform> { leaf };
            // PickForce 0.01 on the prefab.
            prefab.GetComponent<LettuceComponent>().PickForce = 0.01f;
            GameStart.SystemOf<SaladSystem>().LettucePrefabs = new[] { prefab };
            GameStart.SystemOf<SaladSystem>().LettuceParent = new GameObject("Board").transform;
        });
        Progress(RecipeType.Salad, Step.Step1, Stage.Stage2, view);
        var fresh = GameStart.SystemOf<SaladSystem>().LettuceParent.GetComponentInChildren<LettuceComponent>();
        // The fresh head's first leaf and its piece are kept before it is pulled.
        var pulled = fresh.Leaves[0];
        var piece = pulled.GetChild(0).gameObject;
        // Ninety frames let the swap finish before the leaf is dragged.
        EngineHost.Run(90);

        // The leaf is dragged toward the bowl and let go.
        var drag = new PointerEventData(null) { delta = new Vector2(200, 0), pointerCurrentRaycast = new RaycastResult { worldPosition = pulled.position } };
        // The drag moves 200 pixels sideways from the leaf's own position; ending it pulls the
        // leaf off.
        Send(pulled.gameObject, ExecuteEvents.dragHandler, drag);
        Send(pulled.gameObject, ExecuteEvents.endDragHandler);
        // Leaves is empty as soon as the drag ends.
        Assert.Empty(fresh.Leaves);
        // After 10 frames the head still exists.
        EngineHost.Run(10);
        Assert.True(fresh != null);
        // After 40 frames the piece is free at the root and not kinematic, and the head is
        // destroyed.
        EngineHost.Run(30);
        Assert.True(piece != null);
        Assert.False(piece.GetComponent<Rigidbody>().isKinematic);
        Assert.Null(piece.transform.parent);
        Assert.True(fresh == null);
    }

    // A box of that size about its origin, its faces turned outward: a closed mesh, so ShapeSystem measures its volume.
    static Mesh BoxMesh(Vector3 size)
    {
        // Corners are added x outermost, then y, then z, so a corner's index is 4 for +x, plus 2
        // for +y, plus 1 for +z.
        var corners = new List<Vector3>();
        foreach (var x in new[] { -0.5f, 0.5f }) foreach (var y in new[] { -0.5f, 0.5f }) foreach (var z in new[] { -0.5f, 0.5f }) corners.Add(Vector3.Scale(new Vector3(x, y, z), size));
        // Twelve triangles, two per face: 0 to 3 make the -x face, 4 to 7 the +x face, 0, 1, 4, 5
        // the -y face, 2, 3, 6, 7 the +y face, even indices the -z face and odd ones the +z face.
        return new Mesh { vertices = corners.ToArray(), triangles = new[] { 0, 1, 2, 1, 3, 2, 4, 6, 5, 5, 6, 7, 0, 4, 1, 4, 5, 1, 2, 3, 6, 6, 3, 7, 0, 2, 4, 2, 6, 4, 1, 5, 3, 3, 5, 7 } };
    }

    // The ingredient held on the cutting board, as pieces the knife cuts (boxes of the sizes given, at the origin): the
    // inventory slot it came from holds it, and the board's undo panel shows.
    static (InventoryComponent slot, OutsideFoodComponent food) Ingredient(params Vector3[] pieceSizes)
    {
        // The undo panel toggle is given to UndoSystem.
        GameStart.SystemOf<UndoSystem>().UndoPanelToggle = Toggle("UndoPanel");
        // The slot has the drag, inventory, drag-outside, Animator and AnimationEvents parts.
        var slot = Wake<InventoryComponent>(Asleep("Slot", typeof(DragComponent), typeof(InventoryComponent), typeof(DragOutsideComponent), typeof(Animator), typeof(AnimationEvents)));
        var held = Asleep("Carrot", typeof(OutsideFoodComponent), typeof(ViewComponent));
        held.GetComponent<ViewComponent>().Transforms.Add(held.transform);
        var food = Wake<OutsideFoodComponent>(held);
        foreach (var size in pieceSizes)
        {
            // Each piece is sliceable, shaped and viewed by its own transform.
            var piece = Asleep("Piece", typeof(SliceComponent), typeof(ShapeComponent), typeof(ViewComponent), typeof(Sliceable), typeof(MeshFilter), typeof(MeshRenderer));
            piece.GetComponent<ViewComponent>().Transforms.Add(piece.transform);
            piece.GetComponent<MeshFilter>().sharedMesh = BoxMesh(size);
            // Each piece is woken and its entity added to the food's Pieces.
            food.Pieces.Add(Wake<EntityBehaviour>(piece).Entity);
        }
        return (slot, food);
    }

    // A chef's knife stroke released across the triangle its blade swept, cutting in that triangle's plane.
    static SliceData Sweep(params Vector3[] triangle) => new SliceData
    {
        Vertices = triangle, Start = triangle[0], End = triangle[2], Release = true,
        Plane = new Plane(triangle[0], triangle[1], triangle[2]), KnifeType = KnifeType.ChefsKnife
    };

    /// <summary>
    /// Reads a piece's measured volume.
    /// </summary>
    static float Volume(IEntity piece) => piece.GetComponent<SliceComponent>().Volume.Value;

    [Fact]
    public void CuttingIsDoneTheFrameAfterEveryPieceIsBelowTheSmallestSize()
    {
        (InventoryComponent slot, OutsideFoodComponent food) carrot = default;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            CameraAndView(CameraTargetTag.Slice);
            Wake<KnifeComponent>(Asleep("Knife", typeof(KnifeComponent)));
            // A second knife about does not make the cut done twice.
            Wake<KnifeComponent>(Asleep("SecondKnife", typeof(KnifeComponent)));
            // 20 by 2 by 12 cm: 480 cm³, the smallest size being 128.
            carrot = Ingredient(new Vector3(0.2f, 0.02f, 0.12f));
        });
        var done = new List<int>();
        var measured = 0;
        // Records the frame of each CutToTheLimit for this carrot.
        Events.OnEvent<CutToTheLimit>().Where(e => e.OutsideFoodComponent == carrot.food).Subscribe(_ => done.Add(Time.frameCount));
        // Records the last frame a piece's volume was measured.
        Events.OnEvent<IngredientVolumeChanged>().Where(e => carrot.food.Pieces.Contains(e.Entity)).Subscribe(_ => measured = Time.frameCount);
        // Putting the carrot in the slot's ItemContainer measures its piece.
        carrot.slot.ItemContainer.Value = carrot.food;
        // 0.2 * 0.02 * 0.12 is 0.00048 m³, or 480 cm³.
        Assert.Equal(480, Volume(carrot.food.Pieces[0]), 1);

        // Across its length: two halves of 240.
        Publish(Sweep(new Vector3(0, 1, -1), new Vector3(0, -1, -1), new Vector3(0, 0, 1)));
        // The stroke's plane through (0, 1, -1), (0, -1, -1), (0, 0, 1) is x = 0, halving the 20
        // cm length: two 240s, both above 128, so not done.
        EngineHost.Run(10);
        Assert.Equal(new[] { 240f, 240f }, carrot.food.Pieces.Select(p => MathF.Round(Volume(p))));
        Assert.Empty(done);

        // One stroke across both halves: four quarters of 120, each below the smallest size.
        Publish(Sweep(new Vector3(-1, -1, 0), new Vector3(3, -1, 0), new Vector3(-1, 3, 0)));
        // The plane through (-1, -1, 0), (3, -1, 0), (-1, 3, 0) is z = 0, halving the 12 cm depth:
        // four 120s, all under 128.
        EngineHost.Run(10);
        Assert.Equal(new[] { 120f, 120f, 120f, 120f }, carrot.food.Pieces.Select(p => MathF.Round(Volume(p))));
        // Done is published once, one frame after the last measurement, though two knives are
        // present.
        Assert.Equal(new[] { measured + 1 }, done);
    }

    [Fact]
    public void AKnifeStrokeReleasedAcrossAPieceCutsItInTwoInItsIngredient()
    {
        OutsideFoodComponent ingredient = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            CameraAndView(CameraTargetTag.Slice);
            // A 10 cm cube: 1000 cm³.
            ingredient = Ingredient(Vector3.one * 0.1f).food;
        });
        var carrot = ingredient.Pieces[0];
        // The whole cube's volume is kept to compare with the parts' sum.
        var whole = Volume(carrot);
        // A stroke in the plane x = 0.02, 3 cm from one side.
        Publish(Sweep(new Vector3(0.02f, 1, -1), new Vector3(0.02f, -1, -1), new Vector3(0.02f, 0, 1)));
        // Five frames let the cut land.
        EngineHost.Run(5);
        Assert.Equal(2, ingredient.Pieces.Count);
        Assert.DoesNotContain(carrot, ingredient.Pieces);
        // The parts, 7 and 3 cm wide, meet at the stroke, their measured volumes adding up to the whole's.
        var parts = ingredient.Pieces.OrderBy(p => p.GetComponent<Renderer>().bounds.center.x).ToArray();
        // The cube spans -0.05 to 0.05, so the cut at 0.02 leaves parts 0.07 and 0.03 wide, sorted
        // by centre x with the wider one first.
        Assert.Equal(0.02f, parts[0].GetComponent<Renderer>().bounds.max.x, 5);
        Assert.Equal(0.02f, parts[1].GetComponent<Renderer>().bounds.min.x, 5);
        // 7 * 10 * 10 = 700 and 3 * 10 * 10 = 300.
        Assert.Equal(new[] { 700f, 300f }, parts.Select(p => MathF.Round(Volume(p))));
        Assert.Equal(whole, parts.Sum(Volume), 1);
    }

    /// <summary>
    /// A stroke given only its knife and plane, with no swept triangle.
    /// </summary>
    static SliceData Stroke(KnifeType knife, Plane plane) => new SliceData { KnifeType = knife, Plane = plane, Release = true };

    [Fact]
    public void ABreadKnifeStrokeThroughTheLoafsMiddleSplitsItAndOneNearItsTopDoesNot()
    {
        BreadComponent bread = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The camera stands 5 back on z.
            CameraAndView(CameraTargetTag.Slice).camera.transform.position = new Vector3(0, 0, -5);
            var loaf = Bread("Loaf", false);
            loaf.AddComponent<ViewComponent>();
            bread = loaf.GetComponent<BreadComponent>();
            bread.FullBread.transform.SetParent(loaf.transform);
            // The mesh bounds are 0.2 on each side, so the loaf's top is at 0.1.
            bread.FullBread.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 0.2f) };
            bread.UpperHalfBread = new GameObject("Upper");
            bread.LowerHalfBread = new GameObject("Lower");
            // Both halves start hidden.
            bread.UpperHalfBread.SetActive(false);
            bread.LowerHalfBread.SetActive(false);
            Wake<BreadComponent>(loaf);
        });
        var refused = 0;
        // Counts the strokes refused.
        Events.OnEvent<LineEnterEvent>().Where(e => !e.CanSlice).Subscribe(_ => refused++);
        // The plane y = 0.09, 0.01 below the top, is refused once and leaves the loaf whole.
        Publish(Stroke(KnifeType.BreadKnife, new Plane(Vector3.up, new Vector3(0, 0.09f, 0))));
        Assert.Equal(1, refused);
        Assert.True(bread.FullBread.activeSelf);

        // The plane through the middle, y = 0, hides the whole loaf and shows both halves.
        Publish(Stroke(KnifeType.BreadKnife, new Plane(Vector3.up, Vector3.zero)));
        Assert.False(bread.FullBread.activeSelf);
        Assert.True(bread.UpperHalfBread.activeSelf && bread.LowerHalfBread.activeSelf);
    }

    [Fact]
    public void APieceDraggedOntoTheSkewerIsThreadedOnItsAxisAtMostTwoTenthsFromItsMiddle()
    {
        Collider tip = null;
        DragComponent drag = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            CameraAndView(CameraTargetTag.Barbecue);
            // The skewer's Tip is a BoxCollider child.
            var skewer = Asleep("Skewer", typeof(SkewerComponent));
            tip = new GameObject("Tip").AddComponent<BoxCollider>();
            tip.transform.SetParent(skewer.transform);
            Wake<SkewerComponent>(skewer);
            // The drag is the DragComponent of an inventory slot made by Ingredient with no
            // pieces.
            drag = Ingredient().slot.GetComponent<DragComponent>();
        });
        var kebab = new GameObject("Kebab");
        // The pepper, at (0.5, 0.3, 0), is under the kebab.
        var pepper = Food("Pepper", new Vector3(0.5f, 0.3f, 0));
        pepper.transform.SetParent(kebab.transform);
        EngineHost.Run(2);
        // Dragging the kebab with the tip as hit object threads it.
        drag.Dragging.Value = true;
        drag.Target.Value = kebab;
        drag.HitObject.Value = tip.gameObject;
        EngineHost.Run(3);
        Assert.Equal(new[] { pepper.GetComponent<Rigidbody>() }, GameStart.SystemOf<SkewerSystem>().Items);
        // The expected (0.2, 0, 0): the 0.5 along x is clamped to 0.2, and the 0.3 off the axis is
        // dropped.
        Assert.Equal(new Vector3(0.2f, 0, 0), pepper.transform.position);
    }

    /// <summary>
    /// A tool of the given type whose prefab is a bare object named after it.
    /// </summary>
    static BarbecueToolComponent BarbecueTool(BarbecueToolType type)
    {
        var tool = Asleep(type + "Tool", typeof(BarbecueToolComponent), typeof(StageToggle));
        tool.GetComponent<BarbecueToolComponent>().ToolType = type;
        tool.GetComponent<BarbecueToolComponent>().ToolPrefab = Prefab(type.ToString());
        return Wake<BarbecueToolComponent>(tool);
    }

    // A barbecue as the kitchen holds it, with its grill and skewer tools, in a recipe just started.
    static (BarbecueComponent barbecue, BarbecueToolComponent grill, BarbecueToolComponent skewer) Barbecue()
    {
        (BarbecueComponent barbecue, BarbecueToolComponent grill, BarbecueToolComponent skewer) bbq = default;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            CameraAndView(CameraTargetTag.Barbecue);
            // The Container toggle sits under a BarbecuePanel object.
            Toggle("Container", new GameObject("BarbecuePanel").transform);
            var barbecue = Asleep("Barbecue", typeof(BarbecueComponent), typeof(HeaterComponent), typeof(StageToggle));
            // A one-element array, holding only HeatType's default value.
            barbecue.GetComponent<HeaterComponent>().SupportedHeatTypes = new HeatType[1];
            bbq = (Wake<BarbecueComponent>(barbecue), BarbecueTool(BarbecueToolType.Grill), BarbecueTool(BarbecueToolType.Skewer));
            RecipeScenes();
        });
        // The recipe starts after Compose.
        GameStart.SystemOf<StreamSystem>().RecipeStartedAndFaded.Value = Wake<EntityBehaviour>(Asleep("Recipe", typeof(RecipeTagComponent))).Entity;
        return bbq;
    }

    [Fact]
    public void ChoosingABarbecueToolMountsItsCopyAndSetsHowTheBarbecueHeats()
    {
        var bbq = Barbecue();
        var heater = bbq.barbecue.GetComponent<HeaterComponent>();

        // Tapping the grill mounts a copy named Grill(Clone), shown, and sets the heat type to
        // Grill.
        Tap(bbq.grill);
        var grill = bbq.barbecue.CurrentTool.Value;
        Assert.Equal("Grill(Clone)", grill.name);
        Assert.True(grill.activeSelf);
        Assert.Equal(HeatType.Grill, heater.HeatType.Value);

        // Tapping the skewer hides the grill copy, mounts Skewer(Clone), and sets Fry with a heat
        // depth of 0.03.
        Tap(bbq.skewer);
        Assert.False(grill.activeSelf);
        Assert.Equal("Skewer(Clone)", bbq.barbecue.CurrentTool.Value.name);
        Assert.Equal(HeatType.Fry, heater.HeatType.Value);
        Assert.Equal(0.03f, heater.HeatDepth, 5);
    }

    [Fact]
    public void TheCleaningViewDropsTheShownBarbecueToolSoAnotherCanBeChosen()
    {
        var bbq = Barbecue();
        Tap(bbq.grill);
        var grill = bbq.barbecue.CurrentTool.Value;
        Assert.True(grill.activeSelf);

        // After the cleaning view the grill copy is destroyed and CurrentTool is null.
        SettleOnTheCleaningView();
        Assert.True(grill == null);
        Assert.True(bbq.barbecue.CurrentTool.Value == null);

        // A new recipe start lets the skewer be chosen.
        GameStart.SystemOf<StreamSystem>().RecipeStartedAndFaded.Value = Wake<EntityBehaviour>(Asleep("Recipe", typeof(RecipeTagComponent))).Entity;
        Tap(bbq.skewer);
        Assert.Equal("Skewer(Clone)", bbq.barbecue.CurrentTool.Value.name);
    }
}
