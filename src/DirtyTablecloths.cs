/*
 * Narrows the dirt group to tablecloths: entities need DirtComponent and TableclothComponent. The
 * predicate mirrors IsDirty through ToReactiveProperty, so a tablecloth's predicate value moves
 * with every IsDirty value.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;

public class DirtyTablecloths : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(DirtComponent),
            typeof(TableclothComponent)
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
