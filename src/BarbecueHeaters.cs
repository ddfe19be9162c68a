/*
 * Groups entities that carry both a HeaterComponent and a BarbecueComponent. The predicate returns
 * a property fixed at true, so only the required component set filters these entities.
 */
using System;
using AlphaECS;
using UniRx;
using System.Collections.Generic;




public class BarbecueHeaters : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(HeaterComponent),
            typeof(BarbecueComponent)
        };

        Func<IEntity, ReactiveProperty<bool>> predicateFunction = e => new ReactiveProperty<bool>(true);
        Predicates.Add(predicateFunction);

        base.Initialize(eventSystem, poolManager);
    }
}
