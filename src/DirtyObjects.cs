/*
 * Groups entities with a DirtComponent by their dirt state. The predicate converts the IsDirty
 * stream into a ReactiveProperty, so its value tracks each value IsDirty emits rather than a
 * one-off check.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;

public class DirtyObjects : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(DirtComponent)
        };

        Func<IEntity, ReactiveProperty<bool>> predicateFunction = e =>
        {
            var dirt = e.GetComponent<DirtComponent>();
            return dirt.IsDirty.ToReactiveProperty();
        };

        Predicates.Add(predicateFunction);

        base.Initialize(eventSystem, poolManager);
    }
}
