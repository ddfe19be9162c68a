/*
 * Plays, stops and fades Fabric audio events in response to AudioEvents published on the ECS event
 * system, optionally after a delay and optionally positioned on a target object.
 */
using AlphaECS;
using AlphaECS.Unity;
using Fabric;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public class AudioSystem : SystemBehaviour 
{
    /// <summary>
    /// PlayType.None falls back to playing the sound.
    /// </summary>
    private Dictionary<PlayType, EventAction> EventActionMap = new Dictionary<PlayType, EventAction>
    {
	    { PlayType.Play, EventAction.PlaySound },
	    { PlayType.Stop, EventAction.StopSound },
	    { PlayType.FadeIn, EventAction.FadeIn },
	    { PlayType.FadeOut, EventAction.FadeOut },
		{ PlayType.None, EventAction.PlaySound }				        
    };

    private EventManager FabricManager { get { return EventManager.Instance; } }

    [Inject]
    SceneLoadingSystem SceneLoadingSystem;

    public override void OnEnable()
    {
        base.OnEnable();
        // While the scene is fading, only events flagged PlayDuringFade pass, along with Stop and
        // FadeOut requests, so sounds can still be silenced mid-fade.
        EventSystem.OnEvent<AudioEvent>().Where(evt => SceneLoadingSystem.FadingState.Value == FadeState.FadedIn || evt.Options.PlayDuringFade || evt.Options.PlayType == PlayType.Stop || evt.Options.PlayType == PlayType.FadeOut)
            .Subscribe(evt => 
        {
            if (Mathf.Approximately(evt.Options.Delay, 0))
            {
                // Events whose name lookup returns index 0 are dropped without posting.
                if (FabricManager.FindEventNameIndexByName(evt.EventName) == 0) {
                    return;
                }
                if (evt.Options.Is3D)
                {
                    // 3D events are posted on evt.Target so the sound is tied to that object.
                    FabricManager.PostEvent(evt.EventName, EventActionMap[evt.Options.PlayType], evt.Target);
                }
                else
                {
                    FabricManager.PostEvent(evt.EventName, EventActionMap[evt.Options.PlayType]);
                }
            }
            else
            {
                // The fade filter was applied when the event was published; this delayed post does
                // not check it again. Pending timers are cancelled when the system is disposed.
                Observable.Timer(TimeSpan.FromSeconds(evt.Options.Delay)).Subscribe(_ => {
                    if (FabricManager.FindEventNameIndexByName(evt.EventName) == 0) {
                        return;
                    }
                    if (evt.Options.Is3D) {
                        FabricManager.PostEvent(evt.EventName, EventActionMap[evt.Options.PlayType], evt.Target);
                    } else {
                        FabricManager.PostEvent(evt.EventName, EventActionMap[evt.Options.PlayType]);
                    }
                }).AddTo(Disposer);
            }
            
        }).AddTo(Disposer);
    }

}
