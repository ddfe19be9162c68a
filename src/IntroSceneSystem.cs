/*
 * Drives the intro screen. On enable it instantiates the UI prefab for the current language, adds
 * that prefab's animator to the intro animators and wires the skip and start buttons. The first
 * fade-in plays the intro from the start; if the intro already played this session, it instead
 * jumps to the end and launches utilities and modules. Once utilities and modules report launched,
 * the cross promotion is animated in as soon as the UI animator is idle, and the starter purchase
 * UI is shown or hidden depending on the unlock state. Sprites of lock-icon entities stay hidden
 * while the system is enabled.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using DRATEREX.Base;
using DRATEREX.Base.Language;
using DRATEREX.CrossPromotion;
using DRATEREX.Interstitial.Core;
using SubjectNerd.Utilities;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class IntroSceneSystem : SystemBehaviour
{
    [SerializeField, Reorderable]
    List<Animator> IntroAnimators = new List<Animator>();
    [SerializeField, Reorderable]
    List<GameObject> IntroUIPrefabs = new List<GameObject>();
    [SerializeField]
    Button SkipIntroButton;
    Button StartButton;
    public MultiSceneSetup IntroSetup;
    public MultiSceneSetup OpenKitchenSetup;

    [Inject]
    GameDataSystem GameDataSystem { get; set; }

    [Inject]
    StreamSystem StreamSystem { get; set; }
    [Inject]
    SceneLoadingSystem SceneLoadingSystem { get; set; }

    [Inject]
    IAPSetupSystem IAPSetupSystem { get; set; }

    Animator UIAnimator;
    IEnumerable<string> scenesToUnload;

    IGroup LockIcons;
    List<DataProxy> dataProxies;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        LockIcons = CreateGroup(typeof(DataProxyComponent), typeof(ViewComponent));
        // Computed once here from the two setups; the start button publishes one unload per path
        // in this list.
        scenesToUnload = SceneUtilities.GetScenesToUnload(IntroSetup, OpenKitchenSetup);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // The language value minus one indexes the prefab list, so a language value of 1 selects
        // the first prefab. The list needs an entry for every language value in use.
        int languageIndex = (int)DPBaseLanguageManager.Instance.Language - 1;

        var UIGameObject = PrefabFactory.Instantiate(IntroUIPrefabs[languageIndex], transform, true);
        UIAnimator = UIGameObject.GetComponent<Animator>();
        IntroAnimators.Add(UIAnimator);

        // Takes the first Button under the UI, inactive ones included, as the start button.
        StartButton = UIGameObject.GetComponentInChildren<Button>(true);

        GameDataSystem.HasPlayedIntroAnySession
            .DistinctUntilChanged()
            .Subscribe(value =>
            {
                // The skip button takes raycasts only while the intro counts as played in some
                // session; SkipIntro also turns raycasts off.
                SkipIntroButton.targetGraphic.raycastTarget = value;
            })
            .AddTo(Disposer);

        LockIcons.OnAdd()
            .Subscribe(entity =>
            {
                var view = entity.GetComponent<ViewComponent>();
                // Only renderers under the first view transform are hidden, and only active ones.
                // OnDisable re-enables inactive ones as well.
                var spriteRenderers = view.Transforms[0].GetComponentsInChildren<SpriteRenderer>();
                foreach (var sprite in spriteRenderers)
                {
                    sprite.enabled = false;
                }

            }).AddTo(Disposer);

        SkipIntroButton.OnPointerClickAsObservable()
            .Subscribe(_ => SkipIntro())
            .AddTo(Disposer);

        //--Animate intro timed to fade
        SceneLoadingSystem.FadingState
            .Where(state => state == FadeState.FadingIn)
            .FirstOrDefault()
            .Subscribe(_ =>
            {
                // Reached for the first fade-in only. On a first play, the audio event carries
                // false because it is published before the session flag is set; on a replay, it
                // carries true.
                if (GameDataSystem.HasPlayedIntroCurrentSession == false)
                {
                    foreach (var Animator in IntroAnimators)
                        Animator.Play(IntroStates.Entry, IntroLayerInts.BaseLayer, 0);

                    EventSystem.Publish(new IntroAudioEvent(GameDataSystem.HasPlayedIntroCurrentSession));
                    GameDataSystem.HasPlayedIntroCurrentSession = true;
                }
                else
                {
                    SkipIntro();
                    EventSystem.Publish(new IntroAudioEvent(GameDataSystem.HasPlayedIntroCurrentSession));

                    DPBase.Instance.LaunchUtilitiesAndModules();
                    DPInterstitialManager.Instance.UpadateRemoteSettingsInterstitialData();
                }
            })
            .AddTo(Disposer);

        //--Start game
        StartButton.OnPointerClickAsObservable()
            .First() //--Only need to add an event listener once so don't use repeatable lambda
            .Subscribe(_ =>
            {
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "uiClick",
                    Options = new AudioOptions { PlayType = PlayType.Play, PlayDuringFade = true }
                });

                foreach (var path in scenesToUnload)
                {
                    EventSystem.Publish(new UnloadSceneEvent(path, true));
                }
            })
            .AddTo(Disposer);

        // Loaded from the Resources folder named CompositeDataProxies on each enable; AnimateDPIn
        // replays this list before the stream.
        dataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();

        StreamSystem.UtilitiesAndModulesStream
            .Where(evt => evt.Launched)
            .Subscribe(_ =>
            {
                //-Start Modules if is idle
                if (UIAnimator.State(IntroLayerInts.BaseLayer) == IntroStates.Idle)
                {
                    AnimateDPIn();
                    GameDataSystem.HasPlayedIntroAnySession.Value = true;  //play intro only once if not idle
                }
                else
                {
                    // Otherwise waits for the first event of the UI animator entering Idle. This
                    // path also plays the cross-promotion button sound, which the immediate path
                    // does not, and its subscription also ends when UIAnimator is destroyed.
                    EventSystem.OnEvent<AnimatorStateEvent>()
                        .Where(evt => evt.Animator == UIAnimator && evt.State == AnimatorState.Enter && evt.PathHash == IntroStates.Idle)
                        .FirstOrDefault()
                        .ObserveOnMainThread()
                        .Subscribe(_ =>
                        {
                            AnimateDPIn();


                            EventSystem.Publish(new AudioEvent
                            {
                                EventName = "zenleTix/Logo/crossPromoButton",
                                Options = new AudioOptions { PlayType = PlayType.Play }
                            });


                            GameDataSystem.HasPlayedIntroAnySession.Value = true;
                        })
                        .AddTo(Disposer)
                        .AddTo(UIAnimator);
                }
            })
            .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        DRATEREX.CrossPromotion.CPController.AnimateCrossPromotionOut();

        // Entities still in the group get their sprite renderers back, inactive ones included.
        foreach (var entity in LockIcons.Entities)
        {
            var view = entity.GetComponent<ViewComponent>();
            var spriteRenderers = view.Transforms[0].GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var sprite in spriteRenderers)
            {
                sprite.enabled = true;
            }
        }
    }

    void SkipIntro()
    {
        SkipIntroButton.targetGraphic.raycastTarget = false;
        
        // Raycasts on the skip button go off first, even when the intro is already idle and
        // nothing else happens.
        if (UIAnimator.State(IntroLayerInts.BaseLayer) == IntroStates.Idle)
        {
            return;
        }

        foreach (var animator in IntroAnimators)
        {
            // A normalized time of 0.99 restarts each animator at Entry with only the last
            // hundredth of the state left to play.
            animator.Play(IntroStates.Entry, IntroLayerInts.BaseLayer, 0.99f);
        }
    }

    void AnimateDPIn()
    {
        DRATEREX.CrossPromotion.CPController.AnimateCrossPromotionIn();

        // StartWith replays the loaded proxies, so the check runs once per loaded proxy and then
        // once per proxy arriving on the stream. The emitted proxy itself is not read.
        StreamSystem.DataProxyStream.StartWith(dataProxies)
                .Subscribe(dataProxy =>
                {
                // Unlike the Any check in InterstitialSystem, the starter UI is hidden only when
                // every composite proxy is unlocked, and an empty list counts as unlocked. With
                // one proxy still locked, the starter UI is shown.
                bool IsUnlocked = IAPSetupSystem.compositeDataProxies.All(dp => dp.HasUnlocked.Value);
                if (IsUnlocked == false)
                {
                    DRATEREX.IAP.IAP.ShowStarterUI();
                }
                else
                {
                    DRATEREX.IAP.IAP.HideStarterUI();
                }
            })
                .AddTo(Disposer);
    }
}
