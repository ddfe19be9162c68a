/*
 * Groups draggable pasta selectors that have a PastaSelectorComponent and a DragComponent. The
 * predicate turns the selector's CurrentPackage stream into a boolean property that becomes true
 * once a package is present.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;

public class CurryPackageSelectors : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(PastaSelectorComponent),
            typeof(DragComponent)
        };

        Func<IEntity, ReactiveProperty<bool>> predicateFunction = e =>
        {
            var selectorComponent = e.GetComponent<PastaSelectorComponent>();

            // Null packages are filtered out rather than mapped to false. So the property keeps
            // its default false until the first non-null package, then stays true even if
            // CurrentPackage later returns to null.
            return selectorComponent.CurrentPackage
                .DistinctUntilChanged()
                .Where(cp => cp != null)
                .Select(_ => true)
                .ToReactiveProperty();
        };
            
        Predicates.Add(predicateFunction);

        base.Initialize(eventSystem, poolManager);
    }
}
