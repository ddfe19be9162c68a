using System;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The platform jobs (audio, device quality, screen, time, camera, game data), each run through the
// start with what a scene holds. The device values a test sets are put back after it.
public class PlatformTests : IDisposable
{
    readonly (int, int, int) device = (EngineHost.ScreenWidth, EngineHost.ScreenHeight, EngineHost.SystemMemorySize);

    public void Dispose() => (EngineHost.ScreenWidth, EngineHost.ScreenHeight, EngineHost.SystemMemorySize) = device;

    // An entity as a scene holds it, awake: made inside the scene callback, before the systems wake.
    static GameObject Entity(string name, params Type[] parts)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        foreach (var part in parts) gameObject.AddComponent(part);
        var view = gameObject.GetComponent<ViewComponent>();
        if (view != null) view.Transforms.Add(gameObject.transform);
        gameObject.AddComponent<EntityBehaviour>();
        GameStart.Container.InjectGameObject(gameObject);
        gameObject.SetActive(true);
        return gameObject;
    }

    static void Publish<T>(T e) => GameStart.Container.Resolve<IEventSystem>().Publish(e);

    [Fact]
    public void ALowMemoryDeviceGetsTheLowTierAndLosesTheViewsThatNeedMore()
    {
        EngineHost.SystemMemorySize = 2048;
        GameObject medium = null, low = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // The tier the scene saved, evaluated before the device's: the top one destroys nothing.
            GameStart.SystemOf<QualitySettingsSystem>().Performance.Value = DevicePerformance.VeryHigh;
            medium = Entity("Steam", typeof(ViewComponent), typeof(DevicePerformanceComponent));
            medium.GetComponent<DevicePerformanceComponent>().Performance = DevicePerformance.Medium;
            low = Entity("Table", typeof(ViewComponent), typeof(DevicePerformanceComponent));
            low.GetComponent<DevicePerformanceComponent>().Performance = DevicePerformance.Low;
        });
        EngineHost.Step();
        Assert.Equal((1, 1), (QualitySettings.GetQualityLevel(), QualitySettings.masterTextureLimit));
        Assert.True(medium == null);
        Assert.False(low == null);

        // The debug menu's level 0 drops the tier to the lowest.
        Publish(new QualityLevelEvent(0));
        EngineHost.Step();
        Assert.Equal((0, 2), (QualitySettings.GetQualityLevel(), QualitySettings.masterTextureLimit));
        Assert.True(low == null);
    }

    [Fact]
    public void PressingAButtonPlaysTheClickSound()
    {
        GameObject button = null;
        var sounds = new List<string>();
        GameStart.Compose(StartTests.DataFolder(), _ => button = Entity("Play", typeof(Image), typeof(Button), typeof(ViewComponent)));
        EngineHost.Step();
        GameStart.Container.Resolve<IEventSystem>().OnEvent<AudioEvent>().Subscribe(e => sounds.Add(e.EventName));
        ExecuteEvents.Execute(button, new PointerEventData(null), ExecuteEvents.pointerDownHandler);
        Assert.Equal(new[] { "uiClick" }, sounds);
    }

    [Fact]
    public void ALongPhoneScreenInsetsThePanelsAndScalesCanvasesByHeight()
    {
        (EngineHost.ScreenWidth, EngineHost.ScreenHeight) = (2436, 1125);
        GameObject panel = null, canvas = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            panel = Entity("Menu", typeof(RectTransform), typeof(PanelAdaptionComponent), typeof(ViewComponent), typeof(Animator));
            panel.GetComponent<Animator>().enabled = false;
            canvas = Entity("Canvas", typeof(Canvas), typeof(CanvasScaler));
        });
        EngineHost.Run(2);
        var rect = (RectTransform)panel.transform;
        Assert.Equal((new Vector2(156, 0), new Vector2(-156, 0)), (rect.offsetMin, rect.offsetMax));
        Assert.True(panel.GetComponent<Animator>().enabled);
        Assert.Equal(1, canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
    }

    [Fact]
    public void WorldSpaceCanvasesDrawWithTheMainCamerasNestedCamera()
    {
        GameObject mainCamera = null, world = null, screen = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            world = Entity("Labels", typeof(Canvas));
            world.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            screen = Entity("Hud", typeof(Canvas));
            mainCamera = Entity("Main Camera", typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent));
            new GameObject("UI Camera", typeof(Camera)).transform.SetParent(mainCamera.transform);
        });
        EngineHost.Step();
        Assert.Equal(mainCamera.transform.GetChild(0).GetComponent<Camera>(), world.GetComponent<Canvas>().worldCamera);
        Assert.Null(screen.GetComponent<Canvas>().worldCamera);
    }

    [Fact]
    public void ObjectsOfOtherPlatformsAreSwitchedOff()
    {
        GameObject here = null, elsewhere = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            here = Entity("Quit", typeof(PlatformDependentComponent));
            here.GetComponent<PlatformDependentComponent>().ActivePlatforms = new[] { RuntimePlatform.Android, Application.platform };
            elsewhere = Entity("Rate", typeof(PlatformDependentComponent));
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
            EngineHost.RegisterScene("Kitchen", () => { });
            SceneManager.LoadScene("Kitchen", LoadSceneMode.Additive);
            Entity("Kitchen", typeof(ActiveSceneComponent)).GetComponent<ActiveSceneComponent>().ActiveScene = "Kitchen";
        });
        EngineHost.Run(10);
        Assert.Equal("Kitchen", SceneManager.GetActiveScene().name);
    }
}
