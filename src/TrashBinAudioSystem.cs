/*
 * Plays the "trashcan/drop" sound for every AddToTrashBin event by publishing an AudioEvent on the
 * same event system. Nothing is throttled, so each event gives one sound.
 */
using AlphaECS;
using UniRx;

public class TrashBinAudioSystem : AlphaECS.Unity.SystemBehaviour
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        
        // The subscription is taken on enable and added to Disposer, tying its lifetime to the
        // system.
        EventSystem
            .OnEvent<AddToTrashBin>()
            .Subscribe(_ =>
            {
                EventSystem.Publish(new AudioEvent
                {
                    EventName = "trashcan/drop",  
                    Options = new AudioOptions
                    {
                        PlayType = PlayType.Play,
                    }
                });
            })
            .AddTo(Disposer);
        
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
