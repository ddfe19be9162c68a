/*
 * Each test composes the game with `GameStart.Compose` over a data folder, runs the engine host
 * for a set number of frames, then checks scenes, SDK statics and system state. `ComposeIntro`
 * wires the intro's UI, buttons and scene setups inside the compose callback, so they are in place
 * before the first frame runs. Tests that compose twice over one data folder act out two sessions,
 * the second seeing what the first saved. Statics such as the interstitial settings outlive a
 * test, so the test that sets them resets them at its end.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using DRATEREX.Base.GameSettings;
using DRATEREX.IAP;
using DRATEREX.Interstitial;
using DRATEREX.Interstitial.Core;
using Fabric;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class SdkTests
{
    [Fact]
    public void TheStartLaunchesTheSdkAndTheGameHearsIt()
    {
        var launched = new List<int>();
        GameStart.Compose(StartTests.DataFolder());
        // The subscription is made before `Run`, so emissions during the run's frames land in the
        // list; recording the frame count lets `Assert.Single` show the stream fired once in ten
        // frames.
        GameStart.SystemOf<StreamSystem>().UtilitiesAndModulesStream.Subscribe(_ => launched.Add(Time.frameCount));
        EngineHost.Run(10);

        Assert.NotNull(GameObject.Find("DPBase"));
        Assert.Single(launched);
        Assert.IsType<IAPListener>(IAP.Listener);
        Assert.Equal("Vegetarian", DPGameSettingsController.CustomToggleText);
    }

    // The intro as the build holds it: its UI prefab (one a language) with the start button, the
    // skip button, the intro's scene and the kitchen's, which the intro's end loads. Then the intro plays.
    static void ComposeIntro(string dataFolder)
    {
        // The callback runs inside `Compose`, so these fields, scenes and setups exist before the
        // engine runs any frame.
        GameStart.Compose(dataFolder, container =>
        {
            Wire(GameStart.SystemOf<GameDataSystem>(), ("inventoryPath", "Inventory"));
            GameStart.SystemOf<SceneLoadingSystem>().FadeMask = new GameObject("Fade").AddComponent<Image>();
            EngineHost.RegisterScene("Intro", () => new GameObject("Logo"));
            EngineHost.RegisterScene("Kitchen", () => new GameObject("Stove"));
            // Only the intro scene is loaded; the kitchen scene stays registered until the intro's
            // end loads it through `OpenKitchenSetup`.
            SceneManager.LoadScene("Intro", LoadSceneMode.Additive);

            var ui = new GameObject("IntroUI");
            // The controller's `Entry` and `Idle` states on the base layer let `State(0)` report
            // the layer-0 state and let `Play` move it to `Idle`.
            ui.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                layers = { "Base Layer" },
                states = { "Base Layer.Entry", "Base Layer.Idle" }
            };
            new GameObject("Start", typeof(Image), typeof(Button)).transform.SetParent(ui.transform);
            var skip = new GameObject("Skip", typeof(Image), typeof(Button)).GetComponent<Button>();
            skip.targetGraphic = skip.GetComponent<Image>();
            var intro = GameStart.SystemOf<IntroSceneSystem>();
            // Every list entry is the same UI object, so whichever entry the intro picks has the
            // one Start button and Animator.
            Wire(intro, ("IntroUIPrefabs", Enumerable.Repeat(ui, 19).ToList()), ("SkipIntroButton", skip));
            // The intro system and the interstitial system share one setup per scene, so whichever
            // of them loads a scene loads the same registered one.
            intro.IntroSetup = GameStart.SystemOf<InterstitialSystem>().IntroSetup = Setup("Intro");
            intro.OpenKitchenSetup = GameStart.SystemOf<InterstitialSystem>().KitchenCoreSetup = Setup("Kitchen");
        });
        EngineHost.Run(60);
    }

    /// <summary>
    /// Reads the Animator from the UI copy the intro system holds under its own object.
    /// </summary>
    static Animator IntroUI => GameStart.SystemOf<IntroSceneSystem>().GetComponentInChildren<Animator>();

    [Fact]
    public void TheStartButtonLeavesTheIntroForTheKitchen()
    {
        ComposeIntro(StartTests.DataFolder());
        Assert.Equal(IntroStates.Entry, IntroUI.State(0));

        // Skip is never parented to the UI, so the only Button found under it is Start.
        ShopTests.Click(IntroUI.GetComponentInChildren<Button>().gameObject);
        EngineHost.Run(120);
        Assert.False(SceneManager.GetSceneByName("Intro").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Kitchen").isLoaded);
        Assert.NotNull(GameObject.Find("Stove"));
    }

    [Fact]
    public void AReturningPlayerGoesOnToTheKitchenWhenTheInterstitialsAreOnButNoneMayShow()
    {
        var dataFolder = StartTests.DataFolder();
        // The first session leaves the intro once, making the second compose a returning player's
        // session over the same saved data.
        ComposeIntro(dataFolder);
        ShopTests.Click(IntroUI.GetComponentInChildren<Button>().gameObject);
        EngineHost.Run(120);

        // The next session, on a device above the low tier: the interstitial prefab, and a config
        // that switches interstitials on while its only entry may not show.
        ComposeIntro(dataFolder);
        Publish(new QualityLevelEvent(2));
        var prefab = new GameObject("DPInterstitial", typeof(DPInterstitialManager));
        var orientation = new GameObject("Landscape");
        orientation.SetActive(false);
        orientation.transform.SetParent(prefab.transform);
        // One orientation object fills both fields, so either screen orientation finds a child to
        // show.
        Wire(prefab.GetComponent<DPInterstitialManager>(), ("landscape", orientation), ("portrait", orientation));
        EngineHost.RegisterResource("DPInterstitial", prefab);
        var config = new DPInterstitialData { APIVersion = "3", interstitialEnabled = true, interstitialDisplayDurationTime = 5 };
        config.interstitialsData.Add(new InterstitialData { interstitialImageName = "Promo", canShow = false });
        // Interstitials are switched on, but their only entry has `canShow` false; the asserts
        // below check that the flow still reaches the kitchen.
        DPInterstitial.InitializeTest(JsonUtility.ToJson(config));

        ShopTests.Click(IntroUI.GetComponentInChildren<Button>().gameObject);
        EngineHost.Run(120);
        Assert.False(SceneManager.GetSceneByName("Intro").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Kitchen").isLoaded);
        // The interstitial settings outlive a session, as statics do: switch them off for the next test.
        DPInterstitial.InitializeTest("{}");
    }

    [Fact]
    public void AnIntroPlayedToItsEndCanBeSkippedInTheNextSession()
    {
        var dataFolder = StartTests.DataFolder();
        ComposeIntro(dataFolder);
        // Before any intro has reached its end, Skip does not take raycasts, so it cannot be
        // clicked.
        Assert.False(GameObject.Find("Skip").GetComponent<Image>().raycastTarget);
        // The intro's animation reaches Idle, as the engine's state machine tells it.
        IntroUI.Play(IntroStates.Idle, 0);
        Publish(new AnimatorStateEvent(IntroUI, IntroStates.Idle, default, 0, AnimatorState.Enter));
        // The few frames let the intro system handle the `Idle` event before the next session
        // composes over the same data folder.
        EngineHost.Run(5);

        ComposeIntro(dataFolder);
        // After a finished intro in the earlier session, Skip now takes raycasts.
        Assert.True(GameObject.Find("Skip").GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void MusicSwitchedOffInTheSettingsMutesTheMusicAndSwitchedBackOnRestartsTheIdleMusic()
    {
        // Separate snapshot objects let `Assert.Same` tell exactly which one the audio system made
        // current.
        AudioMixerSnapshot soundsOn = new AudioMixerSnapshot(), muteMusic = new AudioMixerSnapshot();
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            Wire(GameStart.SystemOf<VolumeAudioSystem>(), ("SoundsOn", soundsOn),
                ("SoundsOff", new AudioMixerSnapshot()), ("MuteMX", muteMusic), ("MuteSFX", new AudioMixerSnapshot()));
            // The idle music's event name is registered so the event manager can play it, and
            // `Playing` then shows whether it runs.
            EventManager.Instance.EventNames.Add("music/idle");
        });
        EngineHost.Run(5);

        // Switching music off must both move to the `MuteMX` snapshot and stop the idle music;
        // switching it on must return to `SoundsOn` and play the idle music again.
        DPGameSettingsController.SetModuleStatus(DPGameSettingsModuleType.MUSIC, false);
        Assert.Same(muteMusic, AudioMixerSnapshot.Current);
        Assert.DoesNotContain("music/idle", EventManager.Instance.Playing);
        DPGameSettingsController.SetModuleStatus(DPGameSettingsModuleType.MUSIC, true);
        Assert.Same(soundsOn, AudioMixerSnapshot.Current);
        Assert.Contains("music/idle", EventManager.Instance.Playing);
    }
}
