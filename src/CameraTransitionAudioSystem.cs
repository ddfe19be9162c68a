/*
 * Switches music and mixer presets between two modes, characters and stations, as recipes start
 * and end. CurrentMixer records the active preset, so a repeated start or end event does nothing.
 * Each switch stops the current track, resets the dynamic mixer and swaps presets, and 0.8 seconds
 * later starts the other track. Award progress fades the idle music out and back in. OnDisable
 * stops the cooking music and removes both presets.
 */
using System;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using AlphaECS;
using Fabric;
using Zenject;

/// <summary>
/// These are the preset names sent to the dynamic mixer. CurrentMixer always holds one of them or
/// null.
/// </summary>
public class DynamicMixers
{
    public const string Characters = "characters";
    public const string Stations = "stations";
}

public class CameraTransitionAudioSystem : SystemBehaviour
{
    #region Fields
    public EventListComponent EventListComponent;
    /// <summary>
    /// This stays null until the first frame after enabling. While it is null, neither guard
    /// returns early, so recipe events in that frame still switch modes.
    /// </summary>
    string CurrentMixer;
    #endregion

    #region Properties

    [Inject]
    CurrentCustomers CurrentCustomers { get; set; }

    [Inject]
    StreamSystem StreamSystem { get; set; }

    EventManager FabricManager
    {
        get
        {
            return EventManager.Instance;
        }
    }
    #endregion

    #region PublicMethods

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    #endregion



    #region Unity Methods

    public override void OnEnable()
    {
        base.OnEnable();

        // This shared delay separates publishing the stop of one track from playing the other.
        var fadeTimer = TimeSpan.FromSeconds(0.8f);

        // The characters preset is applied one frame after enabling, and CurrentMixer is set to
        // match it.
        Observable.NextFrame().Subscribe(_ =>
        {
            FabricManager.PostEvent("DynamicMixer", EventAction.AddPreset, DynamicMixers.Characters);
            CurrentMixer = DynamicMixers.Characters;
        }).AddTo(Disposer);

        var lastCookingSession = new StringReactiveProperty(string.Empty);

        StreamSystem.MichelinStarAwardStream.Subscribe((MichelinStarAwardEvent evt) =>
        {
            // UIExplosion fades the idle music out while the award plays, and BackToTable plays it
            // again.
            if (evt.Progress == AwardProgress.UIExplosion)
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "music/idle",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.FadeOut,
                        PlayDuringFade = true
                    }
                });
            }

            if (evt.Progress == AwardProgress.BackToTable)
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "music/idle",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.Play,
                        PlayDuringFade = true
                    }
                });
            }
        }).AddTo(Disposer);
        
        // Recipe Ended
        Observable.Merge(StreamSystem.RecipeCompletedAndFaded, StreamSystem.RecipeRestartedAndFaded
        ).Where(e => e != null).Subscribe(_ =>
        {
            // In character mode already, for example a restart following a completion, nothing is
            // changed.
            if (CurrentMixer == DynamicMixers.Characters)
            {
                return;
            }
               
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "music/cooking",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Stop,
                    PlayDuringFade = true
                }
            });
            
            // The mixer is reset first, then the stations preset is removed before characters is
            // added. CurrentMixer is updated straight away so the guards see the new mode.
            FabricManager.PostEvent("DynamicMixer", EventAction.ResetDynamicMixer);
            FabricManager.PostEvent("DynamicMixer", EventAction.RemovePreset, DynamicMixers.Stations);
            FabricManager.PostEvent("DynamicMixer", EventAction.AddPreset, DynamicMixers.Characters);
            CurrentMixer = DynamicMixers.Characters;
            
            // The timer is held by Disposer, so disabling within 0.8 seconds cancels it and the
            // idle track never starts.
            Observable.Timer(fadeTimer).Subscribe(_2 =>
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "music/idle",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.Play,
                        PlayDuringFade = true
                    }
                });
            }).AddTo(Disposer);
        }).AddTo(Disposer);
        
        // Recipe Started
        StreamSystem.RecipeStartedAndFaded.Where(e => e!=null).Subscribe(_ =>
        {
            // The guard mirrors the one above: a second recipe start while in stations mode does
            // nothing.
            if (CurrentMixer == DynamicMixers.Stations)
            {
                return;
            }
            
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "music/idle",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Stop,
                    PlayDuringFade = true
                }
            });
            
            FabricManager.PostEvent("DynamicMixer", EventAction.ResetDynamicMixer);
            FabricManager.PostEvent("DynamicMixer", EventAction.RemovePreset, DynamicMixers.Characters);
            FabricManager.PostEvent("DynamicMixer", EventAction.AddPreset, DynamicMixers.Stations);
            CurrentMixer = DynamicMixers.Stations;
            
            // This timer is also cancelled if the system is disabled before it fires, so the
            // cooking track then never starts.
            Observable.Timer(fadeTimer).Subscribe(_2 =>
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "music/cooking",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.Play,
                        PlayDuringFade = true
                    }
                });
            }).AddTo(Disposer);
        }).AddTo(Disposer);
    }
    
    public override void OnDisable()
    {
        base.OnDisable();
        
        EventSystem.Publish(new AudioEvent()
        {
            EventName = "music/cooking",
            Options = new AudioOptions()
            {
                PlayType = PlayType.Stop,
                PlayDuringFade = true
            }
        });
        
        // Both presets are removed regardless of CurrentMixer. The next OnEnable adds the
        // characters preset back one frame later.
        FabricManager.PostEvent("DynamicMixer", EventAction.ResetDynamicMixer);
        FabricManager.PostEvent("DynamicMixer", EventAction.RemovePreset, DynamicMixers.Stations);
        FabricManager.PostEvent("DynamicMixer", EventAction.RemovePreset, DynamicMixers.Characters);
    }

    #endregion
}
