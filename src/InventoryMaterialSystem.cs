/*
 * Injects the inventory entities into a system whose initialize and enable steps only defer to the
 * base system and add nothing of their own.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;


public class InventoryMaterialSystem : SystemBehaviour
{
    [Inject]
    public InventoryEntities InventoryEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();
    }
}
