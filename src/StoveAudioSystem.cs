/*
 * Plays the stove station's sounds by wiring reactive subscriptions to entity groups, event-system
 * events and the camera and progression streams, then publishing AudioEvents and setting Fabric
 * parameters. Initialize creates the pasta box and curry groups, and OnEnable subscribes to them,
 * so Initialize must run first. OnEnable keeps shared state in closure locals: the current
 * station, stove heat strength, heater type, swap timer and recipe stage. Streams near the top
 * write these locals and the per-heater, per-absorber and per-item handlers further down read
 * them. Every subscription is added to the system's Disposer, and per-entity ones are also added
 * to that entity component's Disposer, so disposing either one ends them.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System;
using UniRx.Triggers;
using Zenject;

public class StoveAudioSystem : SystemBehaviour
{
    /// <summary>
    /// Source of the current heater whose heat type names the drag and stir sounds.
    /// </summary>
    [SerializeField]
    StoveUserComponent StoveUser;

    /// <summary>
    /// Spawned as a child while the camera looks at the stove or the sink. AudioInstance is null
    /// whenever no copy exists.
    /// </summary>
    [SerializeField]
    private GameObject AudioPrefab;
    private GameObject AudioInstance;
    private IGroup Curry;

    [Inject]
    StoveHeaters StoveHeaters { get; set; }

    [Inject]
    StoveAbsorbers StoveAbsorbers { get; set; }

    [Inject]
    StreamSystem StreamSystem { get; set; }

    /// <summary>
    /// Reads the singleton on every access, so each SetParameter call goes to whatever instance
    /// exists at that moment.
    /// </summary>
    Fabric.EventManager FabricManager { get { return Fabric.EventManager.Instance; } }
    
    IGroup PastaBoxes;

    /// <summary>
    /// Animation event string parameter that triggers the absorb sound, bypassing the station and
    /// swap gates.
    /// </summary>
    private const string PlayAbsorb = "PlayAbsorb";

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Pasta boxes get a pick sound. Curry entities, which carry drag, pour and wok sauce
        // components, get pick, open and pour sounds.
        PastaBoxes = CreateGroup(typeof(PastaBoxComponent), typeof(DragComponent));
        Curry = CreateGroup(typeof(DragComponent), typeof(PourComponent), typeof(WokSauceComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Set up camera stream. 
        TimeSpan destructionDelay = TimeSpan.FromSeconds(1);
        // Holds the pending delayed destruction. Each camera change disposes it first, so a quick
        // return cancels the teardown: leave the stove, come back within 1 second, and the timer
        // is cancelled while AudioInstance stays non-null, so nothing is re-instantiated.
        IDisposable destructionDisposer = null;
        StreamSystem.CameraStream.Subscribe(cc =>
        {
            if (destructionDisposer != null)
            {
                destructionDisposer.Dispose();
            }

            if (cc.CameraTarget.Value.Type == CameraTargetTag.Stove || cc.CameraTarget.Value.Type == CameraTargetTag.Sink)
            {
                if (AudioInstance == null)
                {
                    // The null check keeps a second camera event for the stove or sink from
                    // creating a duplicate.
                    AudioInstance = Instantiate(AudioPrefab, transform);
                }
            }
            else
            {
                if (AudioInstance != null)
                {
                    // The instance is destroyed one second after leaving, and only if no further
                    // camera change arrives in that time.
                    destructionDisposer = Observable.Timer(destructionDelay).Subscribe(_ =>
                    {
                        Destroy(AudioInstance);
                        AudioInstance = null;

                    }).AddTo(Disposer);
                }
            }
        }).AddTo(Disposer);

        // Set up stage navigation stream.
        CameraTargetTag currentStation = CameraTargetTag.None;
        // The later event handlers filter on currentStation, so sounds only play while the player
        // is at the stove.
        StreamSystem.ProgressionStream.Subscribe(s =>
        {
            currentStation = s.CameraTargetTag;
        }).AddTo(Disposer);

        // Set up heat strength related variables. 
        float stoveHeatStrength = 0f;
        // Shared by the heater enable, heat intensity and heat type handlers and by the absorb
        // drop sounds. It names which heater loop is currently audible.
        HeatType currentHeaterType = HeatType.None;

        EventSystem.OnEvent<StoveButtonClickedEvent>()
        .Where(_ => currentStation == CameraTargetTag.Stove)
        .Subscribe(
            heat =>
            {
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "stove/button",
                    Options = new AudioOptions { PlayType = PlayType.Play },
                });
            })
        .AddTo(Disposer);

        // Set up stove heat strength audio. 
        EventSystem.OnEvent<StoveHeatChangedEvent>().Subscribe(stoveHeat =>
        {
            // Only the exact values 0 and 0.5 stop or start the burning loop. Other strengths only
            // update the Fabric parameter, so going from 0.5 to 1 keeps the loop running at a new
            // level.
            if (stoveHeat.HeatStrength == 0)
            {
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "stove/burning",
                    Options = new AudioOptions { PlayType = PlayType.Stop }
                });
            }
            else if (stoveHeat.HeatStrength == 0.5f)
            {
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "stove/burning",
                    Options = new AudioOptions { PlayType = PlayType.Play }
                });
            }

            // Stored for the drag, stir and absorb handlers, which pick hot or cold sounds from
            // it.
            stoveHeatStrength = stoveHeat.HeatStrength;
            FabricManager.SetParameter("stoveAudio", "stoveAudio", stoveHeat.HeatStrength);
        }).AddTo(Disposer);

        // Set up stove swap audio for movement between heater units.
        float transitionTimer = 0f;
        EventSystem.OnEvent<CookerUnitChangedEvent>()
        .Where(_ => currentStation == CameraTargetTag.Stove)
        .Subscribe(
            cuc =>
            {
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "stove/swap",
                    Options = new AudioOptions { PlayType = PlayType.Play }
                });
                // While this is nonzero, absorb sounds from item adds and trigger entries are
                // suppressed. Each swap starts its own one-second timer and none is cancelled, so
                // the first timer to fire sets the value back to zero.
                transitionTimer = 1f;
                Observable.Timer(TimeSpan.FromSeconds(transitionTimer))
                .Subscribe(_ =>
                {
                    transitionTimer = 0f;
                })
                .AddTo(Disposer);
            })
        .AddTo(Disposer);

        // Set up drag stream to play audio on dragging ingredients over the cooker. 
        // Throttle the stream so that the audio event is not triggered excessively.
        TimeSpan throttleTime = StaticVariables.TS_0_75;
        // ThrottleFirst passes the first drag event and drops the rest for the throttle window, so
        // continuous dragging yields roughly one sound per window.
        EventSystem.OnEvent<DraggedIngredientEvent>()
            .Where(_ => currentStation == CameraTargetTag.Stove)
            .ThrottleFirst(throttleTime)
            .Subscribe(_ =>
            {
                // The move sound plays only on a lit stove. It reads the heater's type through
                // StoveUser rather than currentHeaterType.
                if (stoveHeatStrength > 0)
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/move/" + HeatTypeUtilities.AsString(StoveUser.CurrentHeater.Value.HeatType.Value),
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                }
            }).AddTo(Disposer);

        // Set up stirring drag audio.
        EventSystem.OnEvent<StirrerDraggedEvent>()
            .Where(_ => currentStation == CameraTargetTag.Stove)
            .ThrottleFirst(throttleTime)
            .Subscribe(_ =>
            {
                // Stirring plays the move sound only when the stove strength is exactly zero.
                if (stoveHeatStrength == 0)
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/move/" + HeatTypeUtilities.AsString(StoveUser.CurrentHeater.Value.HeatType.Value),
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                }

            }).AddTo(Disposer);

        StoveHeaters.OnAdd().Subscribe(hc =>
        {

            // Each added heater gets its own mappedHeatIntensity and previousHeatIntensity through
            // this closure. The intensity and heat type handlers share them.
            HeaterComponent heater = hc.GetComponent<HeaterComponent>();

            // Map heat intensity values to audio scales.
            float mappedHeatIntensity = 0f;
            float previousHeatIntensity = 0f;
            // Re-enabling a heater makes its type the current one even if its intensity has not
            // changed.
            heater.OnEnableAsObservable().Subscribe(_ =>
            {
                currentHeaterType = heater.HeatType.Value;
            }).AddTo(Disposer).AddTo(heater.Disposer);

            heater.HeatIntensity.DistinctUntilChanged().Subscribe(_ =>
            {
                // The quotient is truncated to an index into HeatAudioIntensities, so it must stay
                // within that table's range. For example, intensity 2.5 with conductivity 1 gives
                // level 2.
                int heatLevel = (int)(heater.HeatIntensity.Value / heater.HeatConductivity);
                mappedHeatIntensity = StaticVariables.HeatAudioIntensities[heatLevel];
                // A mapped value of zero stops this heater type's loop.
                if (mappedHeatIntensity == 0)
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/" + HeatTypeUtilities.AsString(heater.HeatType.Value),
                        Options = new AudioOptions { PlayType = PlayType.Stop }
                    });
                }
                else if (mappedHeatIntensity > 0 && previousHeatIntensity == 0)
                {
                    // Play is published one frame later, and currentHeaterType is updated at the
                    // same moment.
                    Observable.NextFrame().Subscribe(l =>
                    {
                        EventSystem.Publish(new AudioEvent
                        {
                            EventName = "stove/" + HeatTypeUtilities.AsString(heater.HeatType.Value),
                            Options = new AudioOptions { PlayType = PlayType.Play }
                        });
                        currentHeaterType = heater.HeatType.Value;
                    }).AddTo(Disposer).AddTo(heater.Disposer);
                }

                // The parameter is set on every change, including zero after a stop.
                FabricManager.SetParameter("stove/" + HeatTypeUtilities.AsString(heater.HeatType.Value),
                                       "stoveAudio",
                                       mappedHeatIntensity);

                previousHeatIntensity = mappedHeatIntensity;

            }).AddTo(Disposer).AddTo(heater.Disposer);

            // When the heat type switches while the heater is audible, the loop named by the
            // previous currentHeaterType is stopped and muted, and the new type's loop starts at
            // the same mapped level. Afterwards currentHeaterType records the new type so the next
            // switch stops the right loop.
            heater.HeatType.DistinctUntilChanged().Subscribe(ht =>
            {
                if (mappedHeatIntensity > 0)
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/" + currentHeaterType,
                        Options = new AudioOptions { PlayType = PlayType.Stop }
                    });
                    FabricManager.SetParameter("stove/" + currentHeaterType,
                                              "stoveAudio", 0);

                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/" + HeatTypeUtilities.AsString(heater.HeatType.Value),
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });

                    FabricManager.SetParameter("stove/" + HeatTypeUtilities.AsString(heater.HeatType.Value),
                                              "stoveAudio", mappedHeatIntensity);
                }

                currentHeaterType = ht;


            }).AddTo(Disposer).AddTo(heater.Disposer);
        }).AddTo(Disposer);

        // Set up stage stream to track what step stage the recipe is in.
        RecipeType currentRecipe = RecipeType.None;
        StepStage currentStepStage = default(StepStage);
        // This second subscription to the same stream records recipe and step stage for the absorb
        // sound choice.
        StreamSystem.ProgressionStream.Subscribe(evt =>
        {
            currentRecipe = evt.RecipeName;
            currentStepStage.Step = evt.State.Step;
            currentStepStage.Stage = evt.State.Stage;


        }).AddTo(Disposer);

        // From absorber add streams, iterate through absorbers and set up absorb and ingredientsOut audio streams.
        TimeSpan absorbAudiothrottleTime = StaticVariables.TS_0_25;
        // Each absorber added to the group gets a drop-sound pipeline and an ingredients-out
        // pipeline.
        StoveAbsorbers.OnAdd().Subscribe(a =>
        {
            // Item adds and matching-layer trigger entries pass only at the stove and outside a
            // swap. The animation event is merged after that filter, so it is not gated.
            // ThrottleFirst over the merged stream means an item add and a trigger entry from one
            // drop produce a single sound within 0.25 seconds.
            AbsorbComponent absorber = a.GetComponent<AbsorbComponent>();
            // Absorb
            Observable.Merge(
                    Observable.Merge(
                        absorber.Items.ObserveAdd().Select(_ => true),
                        absorber.InteractionArea.Value.OnTriggerEnterAsObservable().Where(col => absorber.layerMask.Contains(col.gameObject.layer)).Select(_ => true)
                    )
                    .Where(_ => currentStation == CameraTargetTag.Stove && Mathf.Approximately(transitionTimer, 0)),
                    EventSystem.OnEvent<AnimationEventProxy>().Where(e => e.AnimationEvent.stringParameter == PlayAbsorb).Select(_ => true)
                )
                .ThrottleFirst(absorbAudiothrottleTime)
                .Subscribe(_ =>
                {
                    // In the first step of this recipe the drop is not between food, so use the pasta drop audio name.
                    if (currentRecipe == RecipeType.Sandwich && currentStepStage.Step == Step.Step1 && currentStepStage.Stage == Stage.Stage1)
                    {
                        EventSystem.Publish(new AudioEvent
                        {
                            EventName = "stove/pasta/drop",
                            Options = new AudioOptions { PlayType = PlayType.Play }
                        });
                    }
                    else
                    {

                        // Outside the special first stage, an absorber with no items plays no drop
                        // sound, for example when only the trigger fired.
                        if (absorber.Items.Count <= 0)
                            return;

                        // Hot or cold is chosen from the shared stove strength, and the heater
                        // name comes from currentHeaterType.
                        if (stoveHeatStrength > 0)
                        {
                            EventSystem.Publish(new AudioEvent
                            {
                                EventName = "stove/dropHot/" + HeatTypeUtilities.AsString(currentHeaterType),
                                Options = new AudioOptions { PlayType = PlayType.Play }
                            });
                        }
                        else
                        {
                            EventSystem.Publish(new AudioEvent
                            {
                                EventName = "stove/dropCold/" + HeatTypeUtilities.AsString(currentHeaterType),
                                Options = new AudioOptions { PlayType = PlayType.Play }
                            });
                        }
                    }
                }).AddTo(Disposer).AddTo(absorber.Disposer);

            // Ingredients are out.
            absorber.Items.ObserveRemove()
                .Where(_ => currentStation == CameraTargetTag.Stove)
                .Subscribe(_ =>
                {
                    // Each removed item plays this sound once, so taking out several items plays
                    // it several times.
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/ingredientsOut",
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                }).AddTo(Disposer).AddTo(absorber.Disposer);
        }).AddTo(Disposer);

        PastaBoxes.OnAdd().Subscribe(pb =>
        {
            PastaBoxComponent pastaBox = pb.GetComponent<PastaBoxComponent>();
            DragComponent dc = pb.GetComponent<DragComponent>();

            // DistinctUntilChanged makes the pick sound play once per drag start rather than on
            // repeated true values.
            dc.Dragging.DistinctUntilChanged().Subscribe(d =>
            {
                if (d)
                {
                    // The pasta type string is appended directly after "pick", with no separator.
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/pasta/pick" + PastaBoxUtilities.AsString(pastaBox.Type),
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                }
            }).AddTo(Disposer).AddTo(pastaBox.Disposer);
        }).AddTo(Disposer);

        // Curry audio is a little different because curry has to have a pick and pour audio. 
        Curry.OnAdd().Subscribe(c =>
        {
            DragComponent dc = c.GetComponent<DragComponent>();

            PourComponent pourComponent = c.GetComponent<PourComponent>();

            // Every change in drag state, including a release, replaces the single-use
            // subscription for the open sound. Only one open sound can fire on the next
            // pour start.
            SerialDisposable openDisposer = new SerialDisposable().AddTo(Disposer).AddTo(pourComponent.Disposer);
            // DistinctUntilChanged limits re-subscription of the open sound to actual drag state
            // changes.
            dc.Dragging.DistinctUntilChanged().Subscribe(d =>
            {
                if (d)
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/curry/pick",
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                }

                // Open
                openDisposer.Disposable = pourComponent.State.DistinctUntilChanged().Where(s => s == PourState.Start).Take(1).Subscribe(_ =>
                {
                    // Take(1) ends this subscription after one open sound, until the next drag
                    // change installs a new one.
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "stove/curry/open",
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                });

            }).AddTo(Disposer).AddTo(dc.Disposer);

            // Pour
            pourComponent.State.DistinctUntilChanged().Where(s => s == PourState.Start).Subscribe(_ =>
            {
                // Every pour start plays apply, so the first pour after a drag change plays both
                // open and apply.
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "stove/curry/apply",
                    Options = new AudioOptions { PlayType = PlayType.Play }
                });
            }).AddTo(Disposer).AddTo(pourComponent.Disposer);

        }).AddTo(Disposer);
    }
}
