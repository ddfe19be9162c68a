/*
 * Plays open and close sounds for UI panels, that is, entities with UIMoveComponent and
 * StageToggle. A sound prefix is chosen once per panel. Each distinct isOn value then publishes an
 * AudioEvent named prefix + "/" + "open" or "close".
 */
using AlphaECS;
using UniRx;

public class UIAudioSystem : AlphaECS.Unity.SystemBehaviour
{
    private IGroup UIPanels;
    private string inventory = "inventory";
    private string toolBox = "toolBox";
    private string open = "open";
    private string close = "close";

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        UIPanels = CreateGroup(typeof(UIMoveComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        UIPanels
            .OnAdd()
            .Subscribe(entity =>
            {
                var move = entity.GetComponent<UIMoveComponent>();
                var toggle = entity.GetComponent<StageToggle>();
                // The search includes inactive children. A panel with an InventoryComponent
                // anywhere under its toggle uses "inventory"; any other panel uses "toolBox".
                var prefix = toggle.GetComponentInChildren<InventoryComponent>(true) != null
                    ? inventory
                    : toolBox;
                toggle.isOn
                    .DistinctUntilChanged()
                    .Subscribe(isOn =>
                    {
                        // For example, an inventory panel toggled on plays "inventory/open", and a
                        // toolbox panel toggled off plays "toolBox/close".
                        var postfix = isOn
                            ? open
                            : close;
                        EventSystem.Publish(new AudioEvent
                        {
                            EventName = prefix + "/" + postfix,  
                            Options = new AudioOptions
                            {
                                PlayType = PlayType.Play,
                            }
                        });
                    })
                    .AddTo(Disposer)
                    .AddTo(toggle.Disposer);
            })
            .AddTo(Disposer);
    }
}
