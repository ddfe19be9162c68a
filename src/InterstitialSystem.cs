/*
 * Decides, one frame after the intro scene is unloaded, whether an interstitial is shown before
 * the kitchen scene loads. The interstitial is initialized in Initialize, ahead of OnEnable. If an
 * interstitial is shown, LoadScenes runs from its hide event; otherwise LoadScenes runs at once.
 * LoadScenes records that the kitchen was entered and publishes unloads for the purchase overlay
 * and the cross-promotion scenes. It then schedules destruction of the interstitial manager and
 * publishes the kitchen load.
 */
using AlphaECS.Unity;
using DRATEREX.Base;
using DRATEREX.Interstitial;
using DRATEREX.Interstitial.Core;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using AlphaECS;

public class InterstitialSystem : SystemBehaviour
{
    public MultiSceneSetup IntroSetup;
    public MultiSceneSetup KitchenCoreSetup;
    /// <summary>
    /// Wait between the call to LoadScenes and destroying the interstitial manager's GameObject.
    /// </summary>
    System.TimeSpan InterstitialDestructionDelay = System.TimeSpan.FromSeconds(1);

    [Inject]
    IAPSetupSystem IAPSetupSystem { get; set; }

    [Inject]
    GameDataSystem GameDataSystem { get; set; }

    [Inject]
    QualitySettingsSystem QualitySettingsSystem { get; set; }

    //--Must initialize interstitial early in lifecycle
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DPInterstitial.Initialize();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        //--Wait one frame to prevent an error with logo panel window not being initialized
        EventSystem.OnEvent<UnloadSceneEvent>()
                .Where(evt => evt.SceneName == IntroSetup.Setups[0].path)
                .DelayFrame(1)
                .Subscribe(evt =>
                {
                    bool IsUnlocked = IAPSetupSystem.compositeDataProxies.Any(dp => dp.HasUnlocked.Value);
                    // An interstitial needs all four conditions: enabled in its data, no composite
                    // data proxy unlocked, the kitchen already entered, and performance above Low.
                    // Because LoadScenes is what sets the kitchen flag, the pass that first enters
                    // the kitchen never shows one.
                    if (DPInterstitial.InterstitialData.interstitialEnabled && !IsUnlocked && GameDataSystem.HasEnteredKitchenAnySession.Value == true && QualitySettingsSystem.Performance.Value > DevicePerformance.Low)
                    {
                        // Data can be enabled with nothing to show; then no hide follows, so the
                        // kitchen loads at once.
                        bool shown = false;
                        // The handler is attached only for the duration of ShowInterstitial, so
                        // only a show raised inside that call counts.
                        System.Action onShown = () => shown = true;
                        DPInterstitial.OnShowInterstitial += onShown;
                        DPInterstitial.ShowInterstitial();
                        DPInterstitial.OnShowInterstitial -= onShown;
                        if (!shown)
                        {
                            LoadScenes();
                            return;
                        }
                        // LoadScenes removes itself from the hide event, so it runs once per shown
                        // interstitial.
                        DPInterstitial.OnHideInterstitial += LoadScenes;
                    }
                    else
                    {
                        LoadScenes();
                    }
                })
                .AddTo(Disposer);

    }

    void LoadScenes()
    {
        GameDataSystem.HasEnteredKitchenAnySession.Value = true;

        DPInterstitial.OnHideInterstitial -= LoadScenes;

        //--Dispose in-app purchases overlay
        EventSystem.Publish(new UnloadSceneEvent("Assets/DPInAppPurchase/Assets/Overlay/Scene/IAPOverlay.unity", true));

        //--Dispose cross promotion scenes
        EventSystem.Publish(new UnloadSceneEvent("Assets/DPCrossPromotion2/Scenes/" + DRATEREX.CrossPromotion.CPModuleType.CPAboutUs.ToString() + ".unity", true));
        EventSystem.Publish(new UnloadSceneEvent("Assets/DPCrossPromotion2/Scenes/" + DRATEREX.CrossPromotion.CPModuleType.CPSettings.ToString() + ".unity", true));
        EventSystem.Publish(new UnloadSceneEvent("Assets/DPCrossPromotion2/Scenes/" + DRATEREX.CrossPromotion.CPModuleType.CPPromo.ToString() + ".unity", true));
        EventSystem.Publish(new UnloadSceneEvent("Assets/DPCrossPromotion2/Scenes/" + DRATEREX.CrossPromotion.CPModuleType.CPNews.ToString() + ".unity", true));
        EventSystem.Publish(new UnloadSceneEvent("Assets/DPCrossPromotion2/Scenes/" + DRATEREX.CrossPromotion.CPModuleType.CPMain.ToString() + ".unity", true));

        //add a delay so we are about to unhook from DPInterstitial events before destroying it to dispose of memory
        Observable.Timer(InterstitialDestructionDelay)
            .Subscribe(_ =>
            {
                // Fires after InterstitialDestructionDelay. The kitchen load below is published
                // right away, without waiting for this timer.
                Object.Destroy(DPInterstitialManager.Instance.gameObject);
            })
            .AddTo(Disposer);
        EventSystem.Publish(new LoadSceneEvent(KitchenCoreSetup.Setups[0].path, true));

    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Detaching here keeps a hide that arrives after disable from loading scenes.
        DPInterstitial.OnHideInterstitial -= LoadScenes;
    }
}
