/*
 * Provides debug-only tools. In debug builds it shows the cloud build number and responds to debug
 * buttons, identified by GameObject name, by publishing events for resets, scene reloads, quality,
 * unlocks and score. In other builds it destroys its own GameObject. The static helper methods
 * publish events or clear PlayerPrefs flags through a lazily resolved, static event system. In
 * this class the name EventSystem refers to that static property, so the OnEnable subscriptions
 * also go through the event system resolved from the project context.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Zenject;

public class DebugSystem : SystemBehaviour
{
    private static IEventSystem eventSystem;
    [Inject]
    private GameDataSystem GameDataSystem;

    private IGroup recipes;

    public Text VersionText;

    /// <summary>
    /// Resolved from the project container on first use and then cached. This lets the static
    /// helpers work without an instance.
    /// </summary>
    private static IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }

            return eventSystem;
        }
    }

    /// <summary>
    /// Field names must match the keys in the build manifest JSON, because JsonUtility maps fields
    /// by name.
    /// </summary>
    [Serializable]
    public class UnityCloudBuildManifestData
    {
        public string scmCommitId;
        public string scmBranch;
        public string buildNumber;
        public string buildStartTime;
        public string projectId;
        public string bundleId;
        public string unityVersion;
        public string xcodeVersion;
        public string cloudBuildTargetName;
    }


    private static void PublishFinishedEatingMealEvent()
    {
        EventSystem.Publish(new FinishedEatingMealEvent());
    }

    private static void PublishCoinsCollectedEvent()
    {
        EventSystem.Publish(new CoinsCollectedEvent(5, 1f, 0.2f));
    }

    private static void ClearAwardData()
    {
        // Stores an empty string as the awards data instead of deleting the key.
        PlayerPrefs.SetString(PlayerKeys.Awards, string.Empty);
    }

    private static void ClearHasPlayedIntroData()
    {
        PlayerPrefs.SetInt(PlayerKeys.HasPlayedIntroAnySession, 0);
    }

    private static void ClearHasEnteredKitchenData()
    {
        PlayerPrefs.SetInt(PlayerKeys.HasEnteredKitchenAnySession, 0);
    }

    private static void ClearHasFedAnimalsOnce()
    {
        PlayerPrefs.SetInt(DecorationParameters.IsFirstEatingMeal, 0);
    }

    private static void PublishMichelinStarAwardBackToTableEvent()
    {
        EventSystem.Publish(new MichelinStarAwardEvent(AwardProgress.BackToTable));
    }


    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        recipes = CreateGroup(typeof(LevelUpComponent), typeof(RecipeTagComponent), typeof(PlayerDataComponent));

        // Only debug builds keep this object. A debug build without a manifest just hides the
        // version label.
        if (Debug.isDebugBuild)
        {
            TextAsset manifest = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");

            if (manifest != null)
            {
                UnityCloudBuildManifestData buildManifest = JsonUtility.FromJson<UnityCloudBuildManifestData>(manifest.text);
                // For example, a buildNumber of "42" is shown as "#42".
                VersionText.text = string.Format("#{0}", buildManifest.buildNumber);
            }
            else
            {
                VersionText.gameObject.SetActive(false);
            }
        }
        else
        {
            Destroy(gameObject);
            Resources.UnloadUnusedAssets();
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // The button's GameObject name decides the action. The checks are separate ifs, and each
        // button name matches exactly one of them.
        EventSystem.OnEvent<PointerClickEvent>().Subscribe(e =>
        {
            if (e.Sender.name == "ResetAll")
            {
                EventSystem.Publish(new ResetDataEvent());

                Scene scene = SceneManager.GetActiveScene();
                EventSystem.Publish(new LoadSceneEvent(scene.name, true));
            }


            if (e.Sender.name == "ClearData")
            {
                EventSystem.Publish(new ResetDataEvent());
            }


            if (e.Sender.name == "ReloadScene")
            {
                Scene scene = SceneManager.GetActiveScene();
                EventSystem.Publish(new LoadSceneEvent(scene.name, true));
            }


            if (e.Sender.name == "ToggleQualityLevel")
            {
                // Any level above 0 switches to 0, and level 0 switches to 1.
                int level = ((QualitySettings.GetQualityLevel() > 0) ? 0 : 1);
                EventSystem.Publish(new QualityLevelEvent(level));

                Text text = e.Sender.GetComponentInChildren<Text>();
                // The label reads QualitySettings right after publishing. It shows the new level
                // only if the QualityLevelEvent handler has already applied it.
                text.text = "quality\n" + QualitySettings.GetQualityLevel().ToString();
            }


            if (e.Sender.name == "ToggleIAP")
            {
                List<DataProxy> dataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();

                // If any proxy is still locked, everything is unlocked. Otherwise everything is
                // locked, which includes the case of no proxies loaded.
                if (dataProxies.Any(dp => !dp.HasUnlocked.Value))
                {
                    EventSystem.Publish(new UnlockAll());
                }
                else
                {
                    EventSystem.Publish(new LockAll());
                }
            }


            if (e.Sender.name == "ToggleLevel")
            {
                // Changes the score instead of the level: 0 when the player level is above 0,
                // otherwise 25.
                if (GameDataSystem.PlayerLevel.Value > 0)
                {
                    EventSystem.Publish(new SetScore(0));
                }
                else
                {
                    EventSystem.Publish(new SetScore(25));
                }
            }
        })
        .AddTo(Disposer);

        // Both lock handlers reload every DataProxy from Resources and set HasUnlocked on each
        // one.
        EventSystem.OnEvent<LockAll>().Subscribe(_ =>
        {
            List<DataProxy> dataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();
            dataProxies.ForEach(dataProxy => dataProxy.HasUnlocked.Value = false);
        })
        .AddTo(Disposer);

        EventSystem.OnEvent<UnlockAll>().Subscribe(_ =>
        {
            List<DataProxy> dataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();
            dataProxies.ForEach(dataProxy => dataProxy.HasUnlocked.Value = true);
        })
        .AddTo(Disposer);

        EventSystem.OnEvent<SetScore>().Subscribe(evt => {
            GameDataSystem.Score.Value = evt.Score;
        })
        .AddTo(Disposer);


        // Unlike ToggleLevel, this sets the player level directly.
        EventSystem.OnEvent<SetPlayerLevel>().Subscribe(evt => {
            GameDataSystem.PlayerLevel.Value = evt.Level;
        })
        .AddTo(Disposer);
    }
}
