/*
 * Each test composes a fresh start from the test data folder, builds objects in the compose
 * callback, runs engine host frames and checks what the platform systems did. The tests cover
 * quality tier and frame cap for the device's memory, views removed by tier, the click sound,
 * panel and canvas fitting to the screen's shape, canvas cameras, per-platform objects, the active
 * scene, the clock, grill speed under tongs, stage toggles and light following camera targets,
 * camera fades, animator swaps for recipes, the parents-lock camera, and game data that outlives a
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DPParentsLock;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The platform jobs (audio, device quality, screen, time, camera, game data), each run through the
// start with what a scene holds. The device values a test sets are put back after it.
public class PlatformTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so this tuple holds the device values from before the
    /// test body, and Dispose writes them back afterwards.
    /// </summary>
    readonly (int, int, int) device = (EngineHost.ScreenWidth, EngineHost.ScreenHeight, EngineHost.SystemMemorySize);

    public void Dispose() => (EngineHost.ScreenWidth, EngineHost.ScreenHeight, EngineHost.SystemMemorySize) = device;

    // The main camera, which the camera transition system moves to a target in half a second. Its rig
    // comes first, so that a camera made after the start has it when it joins the camera group.
    static CameraComponent MainCamera()
    {
        var camera = Entity("Main Camera", null, typeof(NestedCamera), typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent));
        var rig = camera.GetComponent<NestedCamera>();
        rig.TranslationTransform = camera.transform;
        // Rotation and zoom share one separate transform, while translation moves the camera
        // object itself.
        rig.RotationTransform = rig.ZoomTransform = new GameObject("Rig").transform;
        return camera.GetComponent<CameraComponent>();
    }

    static CameraTarget Target(CameraTargetTag tag)
    {
        var target = Entity(tag + "View", null, typeof(CameraTarget)).GetComponent<CameraTarget>();
        target.Type = tag;
        // The target transform is the target's own, so the camera is sent to wherever this object
        // stands.
        target.TargetTransform = target.transform;
        target.SequenceDelegate = ScriptableObject.CreateInstance<TweenCameraSequence>();
        // The half-second tween is why the tests below run 31 frames before checking that a
        // transition has ended.
        target.SequenceOptions.Duration = 0.5f;
        return target;
    }

    [Fact]
    public void ALowMemoryDeviceGetsTheLowTierAndLosesTheViewsThatNeedMore()
    {
        EngineHost.SystemMemorySize = 2048;
        // A frame rate of -1 means no cap, so the later value of 30 can only come from the start.
        Application.targetFrameRate = -1;
        GameObject medium = null, low = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The tier the scene saved, evaluated before the device's: the top one destroys nothing.
            GameStart.SystemOf<QualitySettingsSystem>().Performance.Value = DevicePerformance.VeryHigh;
            medium = Entity("Steam", null, typeof(ViewComponent), typeof(DevicePerformanceComponent));
            medium.GetComponent<DevicePerformanceComponent>().Performance = DevicePerformance.Medium;
            low = Entity("Table", null, typeof(ViewComponent), typeof(DevicePerformanceComponent));
            low.GetComponent<DevicePerformanceComponent>().Performance = DevicePerformance.Low;
        });
        EngineHost.Step();
        // Quality level 1 with a texture limit of 1, which drops textures to half resolution.
        Assert.Equal((1, 1), (QualitySettings.GetQualityLevel(), QualitySettings.masterTextureLimit));
        Assert.Equal(30, Application.targetFrameRate); // The start's frame cap, which spares the device too.
        // Unity's == reports a destroyed object as null: the Medium view is gone, the Low one
        // stays.
        Assert.True(medium == null);
        Assert.False(low == null);

        // The debug menu's level 0 drops the tier to the lowest.
        Publish(new QualityLevelEvent(0));
        EngineHost.Step();
        // Level 0 with a texture limit of 2 gives quarter-resolution textures, and now the Low
        // view is gone too.
        Assert.Equal((0, 2), (QualitySettings.GetQualityLevel(), QualitySettings.masterTextureLimit));
        Assert.True(low == null);
    }

    [Fact]
    public void PressingAButtonPlaysTheClickSound()
    {
        GameObject button = null;
        var sounds = new List<string>();
        GameStart.Compose(StartTests.DataFolder(), _ => button = Entity("Play", null, typeof(Image), typeof(Button), typeof(ViewComponent)));
        EngineHost.Step();
        // The subscription is made after the first step, so only sounds from the press are
        // collected.
        Events.OnEvent<AudioEvent>().Subscribe(e => sounds.Add(e.EventName));
        Send(button, ExecuteEvents.pointerDownHandler);
        Assert.Equal(new[] { "uiClick" }, sounds);
    }

    [Theory]
    [InlineData(2436, 1125, 156, true, 1)] // A long phone: panels inset and animated, canvases matched by height.
    [InlineData(1920, 1200, 0, false, 0)] // 16:10: panels full width and still, canvases matched by width.
    public void PanelsAndCanvasesFitTheScreensShape(int width, int height, float inset, bool animated, float match)
    {
        (EngineHost.ScreenWidth, EngineHost.ScreenHeight) = (width, height);
        GameObject panel = null, canvas = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            panel = Entity("Menu", null, typeof(RectTransform), typeof(PanelAdaptionComponent), typeof(ViewComponent), typeof(Animator));
            // The animator starts in the opposite state from the expected one, so the assert shows
            // the system set it.
            panel.GetComponent<Animator>().enabled = !animated;
            ((RectTransform)panel.transform).offsetMin = new Vector2(10, 0);
            canvas = Entity("Canvas", null, typeof(Canvas), typeof(CanvasScaler));
            // A starting match of 0.5 differs from both expected results, 1 and 0.
            canvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0.5f;
        });
        EngineHost.Run(2);
        var rect = (RectTransform)panel.transform;
        Assert.Equal((new Vector2(inset, 0), new Vector2(-inset, 0)), (rect.offsetMin, rect.offsetMax));
        Assert.Equal(animated, panel.GetComponent<Animator>().enabled);
        Assert.Equal(match, canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
    }

    [Fact]
    public void WorldSpaceCanvasesDrawWithTheMainCamerasNestedCamera()
    {
        GameObject mainCamera = null, world = null, screen = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            world = Entity("Labels", null, typeof(Canvas));
            world.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            screen = Entity("Hud", null, typeof(Canvas));
            mainCamera = MainCamera().gameObject;
            // The UI camera is the main camera's first child, the one the world-space canvas is
            // expected to use.
            new GameObject("UI Camera", typeof(Camera)).transform.SetParent(mainCamera.transform);
        });
        EngineHost.Step();
        Assert.Equal(mainCamera.transform.GetChild(0).GetComponent<Camera>(), world.GetComponent<Canvas>().worldCamera);
        // A canvas left in its default screen-space mode gets no camera.
        Assert.Null(screen.GetComponent<Canvas>().worldCamera);
    }

    [Fact]
    public void ObjectsOfOtherPlatformsAreSwitchedOff()
    {
        GameObject here = null, elsewhere = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            here = Entity("Quit", null, typeof(PlatformDependentComponent));
            // The list holds the platform the test runs on, so this object is expected to stay on
            // anywhere.
            here.GetComponent<PlatformDependentComponent>().ActivePlatforms = new[] { RuntimePlatform.Android, Application.platform };
            elsewhere = Entity("Rate", null, typeof(PlatformDependentComponent));
            elsewhere.GetComponent<PlatformDependentComponent>().ActivePlatforms = new[] { RuntimePlatform.IPhonePlayer };
        });
        EngineHost.Step();
        Assert.True(here.activeSelf);
        Assert.False(elsewhere.activeSelf);
    }

    [Fact]
    public void TheNamedSceneIsMadeActiveOnceTheSdkHasLaunched()
    {
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The scene is registered with an empty loader, so the additive load finds it and adds
            // nothing.
            EngineHost.RegisterScene("Kitchen", () => { });
            SceneManager.LoadScene("Kitchen", LoadSceneMode.Additive);
            Entity("Kitchen", null, typeof(ActiveSceneComponent)).GetComponent<ActiveSceneComponent>().ActiveScene = "Kitchen";
        });
        // Ten frames pass before the check that Kitchen has become the active scene.
        EngineHost.Run(10);
        Assert.Equal("Kitchen", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AClockShowsTheDevicesTime()
    {
        ClockComponent clock = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            clock = Entity("Clock", null, typeof(ViewComponent), typeof(ClockComponent)).GetComponent<ClockComponent>();
            clock.HourHand = new GameObject("Hour").transform;
            clock.MinuteHand = new GameObject("Minute").transform;
            // The minute hand's art is drawn 90 degrees off, which the system subtracts.
            clock.MinuteOffset = 90;
        });
        EngineHost.Step();
        clock.Hour.Value = 3;
        clock.Minute.Value = 30;
        // At 3:30 the hour hand is at 3 * 30 + 30 / 60 * 30 degrees; the minute hand at 180, less its art's 90.
        Assert.Equal(105f, clock.HourHand.localEulerAngles.z, 3);
        Assert.Equal(90f, clock.MinuteHand.localEulerAngles.z, 3);
        // Sixty-one frames later the hands show the device's hour on a 12-hour face and its
        // minute.
        EngineHost.Run(61);
        Assert.Equal(DateTime.Now.Hour % 12, clock.Hour.Value);
        Assert.Equal(DateTime.Now.Minute, clock.Minute.Value);
    }

    [Fact]
    public void FoodHeldByTheTongsGrillsSlowerUntilLetGo()
    {
        DragTapComponent tongs = null;
        HeatableComponent sausage = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            tongs = Entity("Tongs", null, typeof(BarbecueTapComponent), typeof(DragTapComponent)).GetComponent<DragTapComponent>();
            sausage = new GameObject("Sausage").AddComponent<HeatableComponent>();
        });
        EngineHost.Step();
        tongs.Target.Value = sausage.transform;
        EngineHost.Run(60);
        // Held by the tongs, the sausage grills at about 0.8 of its speed, checked to two decimals
        // after 60 frames.
        Assert.Equal(0.8f, sausage.GrillSpeed, 2);
        tongs.Target.Value = null;
        EngineHost.Step();
        // One frame after the tongs let go, the speed is back to exactly 1.
        Assert.Equal(1f, sausage.GrillSpeed);
    }

    [Fact]
    public void AStageToggleIsOnOnlyWhileTheCameraRestsOnItsTag()
    {
        CameraComponent camera = null;
        CameraTarget blender = null, table = null;
        StageToggle jars = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            camera = MainCamera();
            (blender, table) = (Target(CameraTargetTag.Blender), Target(CameraTargetTag.Table));
            var tagged = Entity("Jars", null, typeof(CameraTagComponent), typeof(StageToggle), typeof(ViewComponent));
            tagged.GetComponent<CameraTagComponent>().Tag = CameraTargetTag.Blender;
            jars = tagged.GetComponent<StageToggle>();
        });
        EngineHost.Step();
        camera.CameraTarget.Value = blender;
        // Setting the target starts the transition at once, without a step, and the toggle stays
        // off while it runs.
        Assert.Equal(CameraState.Transitioning, camera.State.Value);
        Assert.False(jars.IsOn);
        EngineHost.Run(31);
        Assert.True(jars.IsOn);

        camera.CameraTarget.Value = table;
        // Choosing another target turns the toggle off at once, before any frame.
        Assert.False(jars.IsOn);
    }

    [Fact]
    public void StageTogglesMadeBeforeTheCameraEachSwitchOnAtTheirOwnTag()
    {
        CameraTarget blender = null, table = null;
        StageToggle jars = null, plates = null;
        StageToggle Tagged(string name, CameraTargetTag tag)
        {
            var tagged = Entity(name, null, typeof(CameraTagComponent), typeof(StageToggle), typeof(ViewComponent));
            tagged.GetComponent<CameraTagComponent>().Tag = tag;
            return tagged.GetComponent<StageToggle>();
        }
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            (jars, plates) = (Tagged("Jars", CameraTargetTag.Blender), Tagged("Plates", CameraTargetTag.Table));
            (blender, table) = (Target(CameraTargetTag.Blender), Target(CameraTargetTag.Table));
        });
        EngineHost.Step();
        // The camera comes after the start, as a scene loaded later brings it.
        var camera = MainCamera();
        // One step lets the late camera join before it is given a target.
        EngineHost.Step();
        camera.CameraTarget.Value = blender;
        EngineHost.Run(31);
        // Each toggle follows its own tag: the Blender one is on at the blender and the Table one
        // at the table.
        Assert.Equal((true, false), (jars.IsOn, plates.IsOn));

        camera.CameraTarget.Value = table;
        EngineHost.Run(31);
        Assert.Equal((false, true), (jars.IsOn, plates.IsOn));
    }

    [Fact]
    public void ACameraFadeEventFadesTheMaskIn()
    {
        CameraVFXComponent vfx = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            vfx = Entity("Main Camera", null, typeof(ViewComponent), typeof(Camera), typeof(CameraVFXComponent)).GetComponent<CameraVFXComponent>();
            vfx.CameraMask = new GameObject("Mask").AddComponent<Image>();
            // The mask starts fully clear, so alpha 1 shows the fade ran to the end.
            vfx.CameraMask.color = Color.clear;
        });
        EngineHost.Step();
        Publish(new CameraVFXEvent { VFX = CameraVFX.FadeIn });
        EngineHost.Run(31);
        Assert.Equal(1f, vfx.CameraMask.color.a);
        // The effect resets to None once the fade has finished.
        Assert.Equal(CameraVFX.None, vfx.VFX.Value);
    }

    [Fact]
    public void TheSunMovesToTheLightTargetOfTheCamerasNewTarget()
    {
        CameraComponent camera = null;
        CameraTarget blender = null;
        GameObject sun = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            sun = Entity("Sun", null, typeof(Light));
            // The light system moves this entity, the sun, toward each light target.
            GameStart.SystemOf<LightTransitionSystem>().DirectionalLight = sun.GetComponent<EntityBehaviour>();
            var blenderLight = Entity("BlenderLight", null, typeof(LightTarget)).GetComponent<LightTarget>();
            blenderLight.transform.position = new Vector3(1, 2, 3);
            // The light target's tag is a bit mask: the bit at Blender's value, so one light can
            // serve several camera targets.
            blenderLight.CameraTargetTag = (CameraTargetTag)(1 << (int)CameraTargetTag.Blender);
            blenderLight.SequenceDelegate = ScriptableObject.CreateInstance<LightTweenSequence>();
            camera = MainCamera();
            blender = Target(CameraTargetTag.Blender);
        });
        EngineHost.Step();
        camera.CameraTarget.Value = blender;
        EngineHost.Run(31);
        Assert.Equal(new Vector3(1, 2, 3), sun.transform.position);
    }

    [Fact]
    public void CharactersTakeTheirFridgeControllerForARecipeAndComeBackWithTheirParameters()
    {
        // The main controller has an integer Mood parameter and the Walk and SitIdle states on its
        // base layer.
        var main = new RuntimeAnimatorController { parameters = { new AnimatorControllerParameter { name = "Mood", type = AnimatorControllerParameterType.Int } },
            layers = { "Base Layer" }, states = { "Base Layer.Walk", "Base Layer.SitIdle" } };
        var fridge = new RuntimeAnimatorController();
        Animator chef = null;
        IEntity recipe = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            recipe = Entity("Recipe", null, typeof(RecipeTagComponent)).GetComponent<EntityBehaviour>().Entity;
            // The recipe's scenes, which a recipe start loads: none here.
            var scenes = GameStart.SystemOf<RecipeSceneDependencyLoadingSystem>();
            // Each MultiSceneSetup field of the system gets a new empty setup.
            foreach (var field in scenes.GetType().GetFields().Where(f => f.FieldType == typeof(MultiSceneSetup)))
                field.SetValue(scenes, ScriptableObject.CreateInstance<MultiSceneSetup>());
            // The controllers are found by these resource paths.
            EngineHost.RegisterResource("RuntimeControllers/ChefMainAnimator", main);
            EngineHost.RegisterResource("RuntimeControllers/ChefFridgeAnimator", fridge);
            chef = Entity("Chef(Clone)", null, typeof(ViewComponent), typeof(CharacterComponent), typeof(Animator)).GetComponent<Animator>();
            chef.runtimeAnimatorController = main;
        });
        EngineHost.Step();
        // Mood is set before the swap, so the check after the swap back shows the value carried
        // over.
        chef.SetInteger("Mood", 2);
        var streams = GameStart.SystemOf<StreamSystem>();
        // Setting the started-and-faded stream to the recipe entity makes the chef take the fridge
        // controller within two frames.
        streams.RecipeStartedAndFaded.Value = recipe;
        EngineHost.Run(2);
        Assert.Same(fridge, chef.runtimeAnimatorController);

        streams.RecipeCompletedAndFaded.Value = recipe;
        EngineHost.Run(2);
        Assert.Same(main, chef.runtimeAnimatorController);
        Assert.Equal(2, chef.GetInteger("Mood"));
        // After coming back the chef is in SitIdle on layer 0, as well as keeping Mood 2.
        Assert.Equal(CharacterStates.SitIdle, chef.State(0));
    }

    [Fact]
    public void TheParentsLockCameraRunsOnlyWhileTheGateShows()
    {
        GameObject lockCamera = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            lockCamera = new GameObject("LockCamera", typeof(Camera));
            // The lock camera is a child of the parents-lock manager's object.
            lockCamera.transform.SetParent(new GameObject("ParentsLock", typeof(DPParentsLockManager)).transform);
        });
        EngineHost.Run(2);
        // Two frames after the start the camera is switched off while no gate shows.
        Assert.False(lockCamera.activeSelf);
        // Showing the gate turns the camera on after one frame, and closing it turns the camera
        // off again.
        DPParentsLockManager.Show(_ => { }, false, true);
        EngineHost.Step();
        Assert.True(lockCamera.activeSelf);
        DPParentsLockManager.Close();
        EngineHost.Step();
        Assert.False(lockCamera.activeSelf);
    }

    [Fact]
    public void TheLevelAndTheAwardsSeenAreThereInTheNextSession()
    {
        var folder = StartTests.DataFolder();
        // The same callback is used for both sessions, so both point the game data system at the
        // same inventory path.
        Action<Zenject.DiContainer> scene = _ => Wire(GameStart.SystemOf<GameDataSystem>(), ("inventoryPath", "Inventory"));
        GameStart.Compose(folder, scene);
        EngineHost.Step();
        GameStart.SystemOf<GameDataSystem>().PlayerLevel.Value = 3;
        GameStart.SystemOf<GameDataSystem>().AwardsSeen.Add(2);

        // A second compose on the same folder starts a new session, which reads back the level and
        // awards stored by the first.
        GameStart.Compose(folder, scene);
        EngineHost.Step();
        Assert.Equal(3, GameStart.SystemOf<GameDataSystem>().PlayerLevel.Value);
        Assert.Equal(new[] { 2 }, GameStart.SystemOf<GameDataSystem>().AwardsSeen);
    }
}
