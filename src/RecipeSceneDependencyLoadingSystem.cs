/*
 * Loads and unloads the additive scenes a recipe needs, driven by recipe and meal streams.
 * Starting a recipe publishes a load event for every scene in all six setups. When performance is
 * Medium or below, finishing or restarting a recipe unloads those scenes again, except the first
 * core scene. After a meal is eaten, the system waits for cleaning to finish and then for the
 * camera to rest idle on the table. It then unloads the core, stove and fridge scenes, which it
 * also does when disabled.
 */
using UnityEngine;
using System;
using AlphaECS;
using AlphaECS.Unity;
using System.Linq;
using UniRx;
using Zenject;

public class RecipeSceneDependencyLoadingSystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem;

    [Inject]
    QualitySettingsSystem QualitySettingsSystem;

    public MultiSceneSetup RecipeCoreSetup;
    public MultiSceneSetup FridgeSetup;
    public MultiSceneSetup StoveSetup;
    public MultiSceneSetup OvenSetup;
    public MultiSceneSetup BBQSetup;
    public MultiSceneSetup CuttingBoardSetup;

    public override void OnEnable ()
    {
        base.OnEnable ();

        StreamSystem
            .RecipeStartedAndFaded
            .Where (e => e != null)
            .Subscribe (e => {

                foreach (var s in RecipeCoreSetup.Setups)
                    EventSystem.Publish (new LoadSceneEvent (s.path, true));

                foreach (var s in FridgeSetup.Setups)
                    EventSystem.Publish (new LoadSceneEvent (s.path, true));

                foreach (var s in StoveSetup.Setups)
                    EventSystem.Publish (new LoadSceneEvent (s.path, true));

                foreach (var s in OvenSetup.Setups)
                    EventSystem.Publish (new LoadSceneEvent (s.path, true));

                foreach (var s in BBQSetup.Setups)
                    EventSystem.Publish (new LoadSceneEvent (s.path, true));

                foreach (var s in CuttingBoardSetup.Setups)
                    EventSystem.Publish (new LoadSceneEvent (s.path, true));

            })
            .AddTo (Disposer);

        // The performance level is read once, when the system is enabled, so a later change does
        // not add or remove this subscription.
        if (QualitySettingsSystem.Performance.Value <= DevicePerformance.Medium)
            StreamSystem
            .RecipeCompletedAndFaded
            .Where (name => name != null)
            .Merge (StreamSystem.RecipeRestartedAndFaded.Where (name => name != null))
            .Subscribe (e => {

                // Starts unloading from index 1, so the first core scene stays loaded.
                for (int i = 0; i < RecipeCoreSetup.Setups.Length; i++) {
                    if (i == 0)
                        continue;
                    EventSystem.Publish (new UnloadSceneEvent (RecipeCoreSetup.Setups [i].path, true));
                }
                        
                foreach (var s in FridgeSetup.Setups)
                    EventSystem.Publish (new UnloadSceneEvent (s.path, true));

                foreach (var s in StoveSetup.Setups)
                    EventSystem.Publish (new UnloadSceneEvent (s.path, true));

                foreach (var s in OvenSetup.Setups)
                    EventSystem.Publish (new UnloadSceneEvent (s.path, true));

                foreach (var s in BBQSetup.Setups)
                    EventSystem.Publish (new UnloadSceneEvent (s.path, true));

                foreach (var s in CuttingBoardSetup.Setups)
                    EventSystem.Publish (new UnloadSceneEvent (s.path, true));
            })
            .AddTo (Disposer);

        // Set from cleaning events, and cleared on each recipe start and after the unload below.
        bool hasCleaned = false;

        StreamSystem
            .CleaningStream
            .Subscribe (evt => {
            hasCleaned = evt.IsFinished;
        })
        .AddTo (Disposer);

        StreamSystem.RecipeStartedAndFaded
        .Subscribe (_ => hasCleaned = false)
        .AddTo (Disposer);

        IDisposable waitForCleaning = null;
        IDisposable waitForCamera = null;

        EventSystem
            .OnEvent <FinishedEatingMealEvent>()
            .Subscribe (_ => {

            // Disposes any pending wait from an earlier meal, so only the latest meal's chain can
            // trigger an unload. Both handles are disposed because the camera wait outlives the
            // cleaning wait that created it.
            if (waitForCleaning != null)
                waitForCleaning.Dispose ();

            if (waitForCamera != null)
                waitForCamera.Dispose ();


            waitForCleaning = EventSystem
                .OnEvent <CleaningEvent>()
                .Where (evt => evt.IsFinished)
                .FirstOrDefault ()
                .Subscribe (_2 => {

                // Fires on the first camera update whose target is the table and whose state is
                // Idle, then completes.
                waitForCamera = StreamSystem
                    .CameraStream
                        .Where (cc => cc.CameraTarget.Value.Type == CameraTargetTag.Table && cc.State.Value == CameraState.Idle)
                        .FirstOrDefault ()
                        .Subscribe (_3 => {

                    UnloadScenes ();

                    hasCleaned = false;

                })
                .AddTo (Disposer);

            })
            .AddTo (Disposer);

        })
        .AddTo (Disposer);

    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Disabling publishes the same unloads as the post-meal path.
        UnloadScenes();
    }

    /// <summary>
    /// Covers only the core, stove and fridge setups, including the first core scene. Oven, BBQ and
    /// cutting board scenes are not unloaded here.
    /// </summary>
    private void UnloadScenes()
    {
        foreach (var s in RecipeCoreSetup.Setups)
            EventSystem.Publish(new UnloadSceneEvent(s.path, true));

        foreach (var s in StoveSetup.Setups)
            EventSystem.Publish(new UnloadSceneEvent (s.path, true));

        foreach (var s in FridgeSetup.Setups)
            EventSystem.Publish(new UnloadSceneEvent(s.path, true));
    }
}
