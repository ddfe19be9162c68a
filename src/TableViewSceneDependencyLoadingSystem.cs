/*
 * Loads and unloads the table-view scenes in step with the recipe flow, publishing a
 * LoadSceneEvent or UnloadSceneEvent for each scene path in two MultiSceneSetup assets. The main
 * setup is handled in every phase. The low-end setup is handled only when the performance level,
 * cast to int, is 1 or lower. Scenes load on enable and after a recipe completes or restarts, and
 * unload when a recipe starts or the system is disabled.
 */
using AlphaECS;
using UniRx;
using Utilities;
using Zenject;

public class TableViewSceneDependencyLoadingSystem : AlphaECS.Unity.SystemBehaviour
{   
    [Inject]
    private StreamSystem StreamSystem { get; set; }
    [Inject]
    private QualitySettingsSystem QualitySettingsSystem { get; set; }

    public MultiSceneSetup TableViewSetup;
    public MultiSceneSetup LowEndTableViewSetup;

    public override void OnEnable()
    {
        base.OnEnable();
        foreach (var setup in TableViewSetup.Setups)
        {
            EventSystem.Publish(new LoadSceneEvent(setup.path));
        }

        // Levels 0 and 1 add the low-end scenes; level 2 or higher skips them. Each phase reads
        // the level at that moment rather than reusing an earlier decision.
        if ((int)QualitySettingsSystem.Performance.Value <= 1)
        {
            foreach (var setup in LowEndTableViewSetup.Setups)
            {
                EventSystem.Publish(new LoadSceneEvent(setup.path));
            }
        }
        // A recipe starting, once its fade is done, removes the table view. Null payloads are
        // filtered out so they cannot trigger an unload.
        StreamSystem.RecipeStartedAndFaded
            .Where(e => e != null)
            .Subscribe(e =>
            {
                foreach (var setup in TableViewSetup.Setups)
                {
                    EventSystem.Publish(new UnloadSceneEvent(setup.path));
                }  
                
                if ((int)QualitySettingsSystem.Performance.Value <= 1)
                {
                    foreach (var setup in LowEndTableViewSetup.Setups)
                    {
                        EventSystem.Publish(new UnloadSceneEvent(setup.path));
                    }
                }
            })
            .AddTo(Disposer);

        // Completion and restart are merged, so either one brings the table view back through the
        // same reload.
        StreamSystem.RecipeCompletedAndFaded
            .Merge(StreamSystem.RecipeRestartedAndFaded)
            .Where(e => e != null)
            .Subscribe(e =>
            {
                foreach (var setup in TableViewSetup.Setups)
                {
                    EventSystem.Publish(new LoadSceneEvent(setup.path));
                }

                if ((int)QualitySettingsSystem.Performance.Value <= 1)
                {
                    foreach (var setup in LowEndTableViewSetup.Setups)
                    {
                        // On this reload only, the low-end scenes pass a second argument of true
                        // to LoadSceneEvent.
                        EventSystem.Publish(new LoadSceneEvent(setup.path, true));
                    }
                }
            })
            .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Disabling unloads the same sets that enabling loaded, again gated by the current
        // performance level.
        foreach (var scene in TableViewSetup.Setups)
        {
            EventSystem.Publish(new UnloadSceneEvent(scene.path));
        }

        if ((int)QualitySettingsSystem.Performance.Value <= 1)
        {
            foreach (var setup in LowEndTableViewSetup.Setups)
            {
                EventSystem.Publish(new UnloadSceneEvent(setup.path));
            }
        }
    }
}
