/*
 * Groups draggable inventory entities that carry DragComponent, InventoryComponent,
 * DragOutsideComponent, a Unity Animator and AnimationEvents. No predicate is added.
 */
using System;
using AlphaECS;
using UnityEngine;

public class InventoryEntities : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new System.Collections.Generic.HashSet<Type>
        {
            typeof(DragComponent),
            typeof(InventoryComponent),
            typeof(DragOutsideComponent),
            typeof(Animator),
            typeof(AnimationEvents)
        };

        base.Initialize(eventSystem, poolManager);
    }
}
