/*
 * Plays the "success" sound whenever the camera-target stream reports a Feeding target. It does
 * this by publishing an AudioEvent on the shared event system, and it starts at most one sound
 * within any 0.2-second window.
 */
using AlphaECS;
using UniRx;
using Zenject;

public class SuccessEventAudioSystem : AlphaECS.Unity.SystemBehaviour
{
    [Inject] 
    private StreamSystem StreamSystem;
    
    public override void Initialize(
        AlphaECS.IEventSystem eventSystem, 
        AlphaECS.IPoolManager poolManager,
        AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        
        StreamSystem.CameraTargetStream
            .Where(e => e.Type == CameraTargetTag.Feeding)
            .ThrottleFirst(System.TimeSpan.FromSeconds(0.2f))
            .Subscribe(e => EventSystem.Publish(new AudioEvent
            {
                EventName = "success",  
                Options = new AudioOptions
                {
                    PlayType = PlayType.Play,
                }
            }))
            .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
