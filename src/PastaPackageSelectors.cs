/*
 * Groups entities that have both a pasta selector and a drag component, once the selector holds a
 * current package.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;
using UnityEngine;

public class PastaPackageSelectors : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(PastaSelectorComponent),
            typeof(DragComponent)
        };

        // The stream emits only true, when a non-null package arrives; a later null is filtered
        // out rather than emitting false.
        Predicates.Add(e => {
            var pastaSelector = e.GetComponent<PastaSelectorComponent>();
            return pastaSelector.CurrentPackage
                .DistinctUntilChanged()
                .Where(cp => cp != null)
                .Select(_ => true)
                .ToReactiveProperty();
        });

        base.Initialize(eventSystem, poolManager);
    }

}
