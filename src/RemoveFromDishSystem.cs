/*
 * Subscribes to each dish entity as it is added. The handler body is empty, so an added dish
 * triggers no work, and the subscription is disposed along with this system.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class RemoveFromDishSystem : SystemBehaviour
{
    // -------------------- Injected Object Pools
#pragma warning disable 0649
    [Inject]
    public DishEntities DishEntities { get; set; }
#pragma warning restore 0649
    // -------------------- Injected Object Pools

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        DishEntities.OnAdd().Subscribe(entity =>
        {
        }).AddTo(Disposer);
    }
}
