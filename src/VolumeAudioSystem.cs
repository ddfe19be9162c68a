/*
 * Switches audio mixer snapshots to follow the music and sound-effect settings. Both flags start
 * enabled. Each MUSIC or SFX setting event updates one flag, and the pair then picks one of four
 * snapshots, blended over TransitionTime seconds. Subscribing waits until the next frame after
 * enabling.
 */
using System;
using UnityEngine;
using UniRx;
using UnityEngine.Audio;
using Zenject;

using DRATEREX.Base.GameSettings;

using AlphaECS;
using AlphaECS.Unity;

public class VolumeAudioSystem : SystemBehaviour
{
    [Inject] StreamSystem StreamSystem;

    [SerializeField] AudioMixerSnapshot SoundsOn = default;
    [SerializeField] AudioMixerSnapshot SoundsOff = default;
    [SerializeField] AudioMixerSnapshot MuteMX = default;
    [SerializeField] AudioMixerSnapshot MuteSFX = default;
    [SerializeField] float TransitionTime = 0.5f;

    bool MXEnabled = true;
    bool SFXEnabled = true;

    public override void OnEnable()
    {
        base.OnEnable();

        Observable.NextFrame().Subscribe(_ =>
        {
            StreamSystem.SettingsDataStream.Where(e => e.Type == DPGameSettingsModuleType.MUSIC || e.Type == DPGameSettingsModuleType.SFX).Subscribe(e => 
            {
                if(e.Type == DPGameSettingsModuleType.MUSIC)
                {
                    // When music goes from off to on, an event is published to play music/idle; an
                    // enabled event while music is already on does not replay it.
                    if (!MXEnabled && e.Enabled)
                    {
                        EventSystem.Publish(new AudioEvent() { EventName = "music/idle", Options = new AudioOptions() { PlayType = PlayType.Play, PlayDuringFade = true } });
                    }

                    MXEnabled = e.Enabled;
                }
                else if(e.Type == DPGameSettingsModuleType.SFX)
                {
                    SFXEnabled = e.Enabled;
                }

                // The four branches cover every flag combination: both on, both off, SFX muted
                // only, or music muted only. A transition starts on every event, even when the
                // flags did not change.
                if(MXEnabled && SFXEnabled)
                {
                    SoundsOn.TransitionTo(TransitionTime);
                }
                else if(!MXEnabled && !SFXEnabled)
                {
                    SoundsOff.TransitionTo(TransitionTime);
                }
                else if(MXEnabled && !SFXEnabled)
                {
                    MuteSFX.TransitionTo(TransitionTime);
                }
                else if(!MXEnabled && SFXEnabled)
                {
                    MuteMX.TransitionTo(TransitionTime);
                }
            }).AddTo(Disposer);
        }).AddTo(Disposer);
    }
}
