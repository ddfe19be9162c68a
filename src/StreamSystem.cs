/*
 * Exposes game state as observable streams built on the event system, so late subscribers can
 * still learn the current state. OnEnable stores the latest event of each kind in private fields,
 * and each stream getter puts that stored event in front of the live events. Initialize builds the
 * food menu, feeding, food order and data proxy streams, and OnEnable needs the EventSystem it
 * sets up. OnEnable also records the previous camera target and stage one frame late. It then
 * starts timers that push the matching entity into the three recipe properties when the camera is
 * partway through a move.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using GameSettingsController = DRATEREX.Base.GameSettings.DPGameSettingsController;
using GameSettingsModuleType = DRATEREX.Base.GameSettings.DPGameSettingsModuleType;
using Zenject;
using System;

public class StreamSystem : SystemBehaviour
{
    /// <summary>
    /// Assigned only in Initialize, so it stays null until Initialize has run.
    /// </summary>
    public IObservable<StageNavigationEvent> FeedingCompleted;

    /// <summary>
    /// Latest event of this kind, stored by an OnEnable subscription and replayed first by the
    /// matching stream getter; null until one arrives.
    /// </summary>
    private StageNavigationEvent CurrentStageNavigationEvent;
    private CleaningEvent CurrentCleaningEvent;
    private UtilitiesAndModulesLaunchedEvent CurrentUtilitiesAndModulesEvent;
    /// <summary>
    /// The music, SFX and custom fields each hold the latest event of one settings type, while
    /// CurrentSettingsDataEvent holds the latest of any type.
    /// </summary>
    private SettingsDataChangedEvent CurrentMusicSettingsEvent;
    private SettingsDataChangedEvent CurrentSFXSettingsEvent;
    private SettingsDataChangedEvent CurrentCustomSettingsEvent;
    private SettingsDataChangedEvent CurrentSettingsDataEvent;
    private LoadSceneEvent CurrentLoadSceneEvent;
    private IntroAudioEvent CurrentIntroAudioEvent;
    private MichelinStarAwardEvent CurrentMichelinStarAwardEvent;

    /// <summary>
    /// Recomputed on every StageNavigationEvent: true only while that event targets Feeding and its
    /// camera state is Idle.
    /// </summary>
    public bool FoodReady;

    /// <summary>
    /// Group of entities carrying a FoodOrderComponent, created in Initialize; CustomerStream reads
    /// it.
    /// </summary>
    private IGroup FoodOrders;
    private IEntity CurrentCustomer;
    /// <summary>
    /// Emits a DataProxy each time its HasUnlocked value changes to a different value.
    /// </summary>
    public IObservable<DataProxy> DataProxyStream;

    public IObservable<EnablerPreferenceChangedEvent> FoodMenuOpened { get; set; }
    public IObservable<EnablerPreferenceChangedEvent> FoodMenuClosed { get; set; }
    public IObservable<EnablerPreferenceChangedEvent> FoodMenuInteractable { get; set; }
    public IObservable<bool> FoodMenuStream { get; set; }

    public IObservable<IEntity> CameraReady
    {
        get
        {
            return Cameras.OnAdd();
        }
    }

    [Inject]
    CameraEntities Cameras { get; set; }

    public IObservable<StageNavigationEvent> ProgressionStream
    {
        get
        {
            // StartWith reads the cached field when the getter is called, not when someone
            // subscribes. The Where drops the null seed when no event has been seen yet.
            return EventSystem.OnEvent<StageNavigationEvent>().StartWith(CurrentStageNavigationEvent).Where(evt => evt != null);
        }
    }

    public IObservable<CleaningEvent> CleaningStream
    {
        get
        {
            return EventSystem.OnEvent<CleaningEvent>().StartWith(CurrentCleaningEvent).Where(evt => evt != null);
        }
    }

    public IObservable<UtilitiesAndModulesLaunchedEvent> UtilitiesAndModulesStream
    {
        get
        {
            // The Launched check applies to the cached seed as well, so a stored event with
            // Launched false is not replayed.
            return EventSystem.OnEvent<UtilitiesAndModulesLaunchedEvent>().StartWith(CurrentUtilitiesAndModulesEvent).Where(evt => evt != null && evt.Launched);
        }
    }

    public IObservable<SettingsDataChangedEvent> SettingsDataStream
    {
        get
        {
            // Replays in order music, SFX, custom, then latest of any type. The latest of any type
            // always matches one of the first three, so that event reaches a new subscriber twice.
            return EventSystem.OnEvent<SettingsDataChangedEvent>().StartWith(new SettingsDataChangedEvent[] { CurrentMusicSettingsEvent, CurrentSFXSettingsEvent, CurrentCustomSettingsEvent, CurrentSettingsDataEvent }).Where(evt => evt != null);
        }
    }

    public IObservable<SettingsDataChangedEvent> VeggieModeStream
    {
        get
        {
            // The type filter runs before StartWith, so it applies only to live events; the seed
            // is a custom event by how it is stored.
            return EventSystem.OnEvent<SettingsDataChangedEvent>().Where(e => e.Type == GameSettingsModuleType.CUSTOM).StartWith(CurrentCustomSettingsEvent).Where(evt => evt != null);
        }
    }

    public IObservable<LoadSceneEvent> LoadSceneStream
    {
        get
        {
            return EventSystem.OnEvent<LoadSceneEvent>().StartWith(CurrentLoadSceneEvent).Where(evt => evt != null);
        }
    }

    public IObservable<IntroAudioEvent> IntroAudioStream
    {
        get
        {
            return EventSystem.OnEvent<IntroAudioEvent>().StartWith(CurrentIntroAudioEvent).Where(evt => evt != null);
        }
    }

    public IObservable<MichelinStarAwardEvent> MichelinStarAwardStream
    {
        get
        {
            return EventSystem.OnEvent<MichelinStarAwardEvent>().StartWith(CurrentMichelinStarAwardEvent).Where(evt => evt != null);
        }
    }

    public IObservable<CameraTarget> CameraTargetStream
    {
        get
        {
            // SelectMany merges the CameraTarget changes of every camera added to the group into
            // one stream, without nulls.
            return Cameras.OnAdd().SelectMany(e => e.GetComponent<CameraComponent>().CameraTarget).Where(target => target != null);
        }
    }

    public IObservable<CameraState> CameraStateStream
    {
        get
        {
            return Cameras.OnAdd().SelectMany(e => e.GetComponent<CameraComponent>().State);
        }
    }

    public IObservable<CameraComponent> CameraStream
    {
        get
        {
            // Emits the camera component whenever its target or its state changes, so subscribers
            // can read both current values from one item.
            return Cameras.OnAdd().SelectMany(e =>
            {
                CameraComponent cameraComponent = e.GetComponent<CameraComponent>();

                IObservable<CameraComponent> target = cameraComponent.CameraTarget.Select(_ => cameraComponent);
                IObservable<CameraComponent> state = cameraComponent.State.Select(_ => cameraComponent);

                return Observable.Merge(target, state);
            });
        }
    }

    /// <summary>
    /// Set with SetValueAndForceNotify, so subscribers are notified even when the same entity is
    /// set twice in a row.
    /// </summary>
    public EntityReactiveProperty RecipeStartedAndFaded = new EntityReactiveProperty();
    public EntityReactiveProperty RecipeRestartedAndFaded = new EntityReactiveProperty();
    public EntityReactiveProperty RecipeCompletedAndFaded = new EntityReactiveProperty();

    [Inject]
    StageNavigationEntities StageNavigators { get; set; }

    public IObservable<IEntity> StageStream
    {
        get
        {
            return StageNavigators.OnAdd().SelectMany(e =>
            {
                // Skip(1) drops the first value CurrentStage emits on subscription, so only later
                // stage changes produce the navigator entity.
                IObservable<IEntity> state = e.GetComponent<StageNavigationComponent>().CurrentStage.Skip(1).Select(_ => e);

                return state;
            });
        }
    }

    public IObservable<IEntity> CustomerStream
    {
        get
        {
            // One inner stream per food order; null customers are filtered out.
            return FoodOrders.OnAdd().SelectMany(e => e.GetComponent<FoodOrderComponent>().Customer).Where(e => e != null);
        }
    }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Fires when any enablable of type FoodMenu in the new preference carries the Maximizing
        // command; events with a null preference value are ignored.
        FoodMenuOpened = EventSystem.OnEvent<EnablerPreferenceChangedEvent>().Where(e => e.Preference.Value != null && e.Preference.Value.Enablables.Any(c => c.Type == EnablableType.FoodMenu && c.Command == AnimatorCommands.Maximizing));
        FoodMenuClosed = EventSystem.OnEvent<EnablerPreferenceChangedEvent>().Where(e => e.Preference.Value != null && e.Preference.Value.Enablables.Any(c => c.Type == EnablableType.FoodMenu && c.Command == AnimatorCommands.Minimizing));
        FoodMenuInteractable = EventSystem.OnEvent<EnablerPreferenceChangedEvent>().Where(e => e.Preference.Value != null && e.Preference.Value.Enablables.Any(c => c.Type == EnablableType.FoodMenu && c.Command == AnimatorCommands.Interactable));

        // Maps opening to true, and both closing and becoming interactable to false.
        FoodMenuStream = Observable.Merge(
            FoodMenuOpened.Select(_ => true),
            FoodMenuClosed.Select(_ => false)
        ).Merge(
            FoodMenuInteractable.Select(_ => false)
        );

        // Feeding counts as complete when navigation targets the Table with step None.
        // ThrottleFirstFrame(5) passes the first such event and drops repeats within the next five
        // frames.
        FeedingCompleted = EventSystem.OnEvent<StageNavigationEvent>().Where(e => e.CameraTarget.Type == CameraTargetTag.Table && e.State.Step == Step.None).ThrottleFirstFrame(5);

        FoodOrders = CreateGroup(typeof(FoodOrderComponent));

        // Proxies are loaded from two Resources folders and merged into a single stream.
        List<DataProxy> dataProxies = Resources.LoadAll<DataProxy>("DataProxies").ToList();
        dataProxies.AddRange(Resources.LoadAll<DataProxy>("CompositeDataProxies"));

        DataProxyStream = Observable.Merge(
            dataProxies.Select(dp => dp.HasUnlocked.DistinctUntilChanged().Select(_ => dp))
        );
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Each subscription stores the latest event for the stream getters and is disposed with
        // the Disposer.
        EventSystem.OnEvent<StageNavigationEvent>().Subscribe(evt => CurrentStageNavigationEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<CleaningEvent>().Subscribe(evt => CurrentCleaningEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<UtilitiesAndModulesLaunchedEvent>().Subscribe(evt => CurrentUtilitiesAndModulesEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<SettingsDataChangedEvent>().Subscribe(evt => CurrentSettingsDataEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<SettingsDataChangedEvent>().Where(evt => evt.Type == GameSettingsModuleType.CUSTOM).Subscribe(evt => CurrentCustomSettingsEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<SettingsDataChangedEvent>().Where(evt => evt.Type == GameSettingsModuleType.MUSIC).Subscribe(evt => CurrentMusicSettingsEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<SettingsDataChangedEvent>().Where(evt => evt.Type == GameSettingsModuleType.SFX).Subscribe(evt => CurrentSFXSettingsEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<StageNavigationEvent>().Subscribe(evt => FoodReady = evt.CameraTarget.Type == CameraTargetTag.Feeding && evt.CameraState == CameraState.Idle).AddTo(Disposer);
        EventSystem.OnEvent<LoadSceneEvent>().Subscribe(evt => CurrentLoadSceneEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<IntroAudioEvent>().Subscribe(evt => CurrentIntroAudioEvent = evt).AddTo(Disposer);
        EventSystem.OnEvent<MichelinStarAwardEvent>().Subscribe(evt => CurrentMichelinStarAwardEvent = evt).AddTo(Disposer);

        // Captured by the three sequences below. DelayFrame(1) updates it one frame after a camera
        // change, so handlers running in the same frame still see the target before the change.
        CameraTarget previousCameraTarget = null;
        CameraStream.DelayFrame(1).Subscribe(cameraComponent =>
        {
            previousCameraTarget = cameraComponent.CameraTarget.Value;
        }).AddTo(Disposer);

        // Updated one frame after each stage change in the same way, so the restart filter below
        // compares against the stage that came before.
        StepStage previousStepStage = new StepStage();
        StageStream.DelayFrame(1).Subscribe(stageEntity =>
        {
            previousStepStage = stageEntity.GetComponent<StageNavigationComponent>().CurrentStage.Value;
        }).AddTo(Disposer);

        // Holds the pending start timer. Each new recipe order disposes it first, so only the
        // latest order can fire.
        IDisposable startedSequence = null;
        EventSystem.OnEvent<RecipeOrderedEvent>().Subscribe(evt =>
        {
            // First() waits for the next target or state change of any camera after the order,
            // then stops listening.
            CameraStream.First().Subscribe(cameraComponent =>
            {
                if (startedSequence != null)
                {
                    startedSequence.Dispose();
                }

                CameraTarget target = cameraComponent.CameraTarget.Value;
                // An override applies when its Target equals the camera's previous target;
                // otherwise the target's own sequence options are used.
                CameraTargetOverride targetOverride = target.Overrides.Where(ct => ct.Target == previousCameraTarget).FirstOrDefault();

                float delay = (targetOverride != null ? targetOverride.Options.Delay : target.SequenceOptions.Delay);
                float duration = (targetOverride != null ? targetOverride.Options.Duration : target.SequenceOptions.Duration);

                // Fires at delay plus half the duration, e.g. delay 0.5 s and duration 2 s fire at
                // 1.5 s. If the camera target has changed by then, TakeWhile completes the timer
                // without emitting.
                startedSequence = Observable.Timer(TimeSpan.FromSeconds(delay + duration / 2.0f))
                .TakeWhile(_2 =>
                {
                    return target == cameraComponent.CameraTarget.Value;
                })
                .Subscribe(_2 =>
                {
                    // Emits the stage navigator whose recipe name matches the ordered recipe, or
                    // null if none matches.
                    RecipeStartedAndFaded.SetValueAndForceNotify(StageNavigators.Entities.Where(e => e.GetComponent<RecipeTagComponent>().RecipeName == evt.Recipe.GetComponent<RecipeTagComponent>().RecipeName).FirstOrDefault());
                })
                .AddTo(Disposer);
            }).AddTo(Disposer);
        }).AddTo(Disposer);

        IDisposable completedSequence = null;
        // On reaching Step4, waits for the camera to move to a Feeding target before timing the
        // completed notification.
        StageStream.Where(e => e.GetComponent<StageNavigationComponent>().CurrentStage.Value.Step == Step.Step4).Subscribe(e =>
        {
            CameraStream.Where(cameraComponent => cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Feeding).First().Subscribe(cameraComponent =>
            {
                if (completedSequence != null)
                {
                    completedSequence.Dispose();
                }

                CameraTarget target = cameraComponent.CameraTarget.Value;
                CameraTargetOverride targetOverride = target.Overrides.Where(ct => ct.Target == previousCameraTarget).FirstOrDefault();

                float delay = (targetOverride != null ? targetOverride.Options.Delay : target.SequenceOptions.Delay);
                float duration = (targetOverride != null ? targetOverride.Options.Duration : target.SequenceOptions.Duration);

                // Same timing and camera-unchanged check as the start sequence, using the Feeding
                // target's options.
                completedSequence = Observable.Timer(TimeSpan.FromSeconds(delay + duration / 2.0f))
                .TakeWhile(_2 =>
                {
                    return target == cameraComponent.CameraTarget.Value;
                })
                .Subscribe(_2 =>
                {
                    RecipeCompletedAndFaded.SetValueAndForceNotify(e);
                })
                .AddTo(Disposer);
            }).AddTo(Disposer);
        }).AddTo(Disposer);

        IDisposable restartedSequence = null;
        // A move to step None counts as a restart only if the previous stage was not Step4;
        // leaving Step4 for None is the completion path. The camera must then reach the Table
        // target.
        StageStream.Where(e => e.GetComponent<StageNavigationComponent>().CurrentStage.Value.Step == Step.None)
            .Where(a => previousStepStage.Step != Step.Step4)
            .Subscribe(e =>
            {
                CameraStream.Where(cameraComponent => cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Table).First().Subscribe(cameraComponent =>
                {
                    if (restartedSequence != null)
                    {
                        restartedSequence.Dispose();
                    }

                    CameraTarget target = cameraComponent.CameraTarget.Value;
                    CameraTargetOverride targetOverride = target.Overrides.Where(ct => ct.Target == previousCameraTarget).FirstOrDefault();

                    float delay = (targetOverride != null ? targetOverride.Options.Delay : target.SequenceOptions.Delay);
                    float duration = (targetOverride != null ? targetOverride.Options.Duration : target.SequenceOptions.Duration);

                    // Same timing and camera-unchanged check, using the Table target's options.
                    restartedSequence = Observable.Timer(TimeSpan.FromSeconds(delay + duration / 2.0f))
                    .TakeWhile(_2 =>
                    {
                        return target == cameraComponent.CameraTarget.Value;
                    })
                    .Subscribe(_2 =>
                    {
                        RecipeRestartedAndFaded.SetValueAndForceNotify(e);
                    })
                    .AddTo(Disposer);
                }).AddTo(Disposer);
            }).AddTo(Disposer);

        // Seeds the per-type settings events from the settings controller's current module status.
        CurrentMusicSettingsEvent = new SettingsDataChangedEvent(GameSettingsModuleType.MUSIC, GameSettingsController.GetModuleStatus(GameSettingsModuleType.MUSIC));
        CurrentSFXSettingsEvent = new SettingsDataChangedEvent(GameSettingsModuleType.SFX, GameSettingsController.GetModuleStatus(GameSettingsModuleType.SFX));
        CurrentCustomSettingsEvent = new SettingsDataChangedEvent(GameSettingsModuleType.CUSTOM, GameSettingsController.GetModuleStatus(GameSettingsModuleType.CUSTOM));

        // Publishing after the subscriptions above lets the any-type cache also record them, so it
        // ends holding the custom event; subscribers already listening receive them too.
        EventSystem.Publish(CurrentMusicSettingsEvent);
        EventSystem.Publish(CurrentSFXSettingsEvent);
        EventSystem.Publish(CurrentCustomSettingsEvent);
    }
}
