/*
 * Plays intro music and effects from intro audio events, and stops the intro effects when the
 * OpenKitchen scene load appears on the load stream.
 */
using AlphaECS.Unity;
using DRATEREX.Base;
using UniRx;

public class IntroTransitionAudioSystem : SystemBehaviour
{
    [Zenject.Inject]
    StreamSystem StreamSystem;

    Fabric.EventManager FabricManager
    {
        get { return Fabric.EventManager.Instance; }
    }

    public override void OnEnable()
    {

        base.OnEnable();

        //Delay to let chil scene listener come on before firing
        StreamSystem.IntroAudioStream
            .ThrottleFrame(5)
            .Subscribe(e =>
            {
                // ThrottleFrame(5) passes an event only after five frames with no newer one, so a
                // burst yields just the last event. Sound plays only when that event reports the
                // intro as not yet played.
                if (!e.HasPlayedIntro)
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "music/idle",
                        Options = new AudioOptions { PlayType = PlayType.Play, PlayDuringFade = true }
                    });

                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "introScene/sfx",
                        Options = new AudioOptions { PlayType = PlayType.Play, PlayDuringFade = true }
                    });
                }
            })
            .AddTo(Disposer);

        StreamSystem.LoadSceneStream
            .Subscribe(e =>
            {
                // Matched by exact scene path; a load of any other scene leaves the effects
                // playing.
                if (e.SceneName == "Assets/Prototype/Scenes/OpenKitchen.unity")
                {
                    EventSystem.Publish(new AudioEvent
                    {
                        EventName = "introScene/sfx",
                        Options = new AudioOptions { PlayType = PlayType.Stop, PlayDuringFade = true }
                    }); ;
                }
            })
            .AddTo(Disposer);

    }
}
