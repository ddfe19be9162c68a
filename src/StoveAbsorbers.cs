/*
 * Groups entities whose absorb component is a pot, pan, deep fryer or wok, the absorbers used on a
 * stove.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;

public class StoveAbsorbers : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(AbsorbComponent)
        };

        Predicates.Add(e =>
        {
            var absorbComponent = e.GetComponent<AbsorbComponent>();
            // The type is read once when the predicate runs and the property is never updated
            // afterward, so a later type change does not move the entity into or out of the group.
            var reactiveProperty = new ReactiveProperty<bool>();
            reactiveProperty.Value = absorbComponent.Type == AbsorbType.Pot 
                                     || absorbComponent.Type == AbsorbType.Pan
                                     || absorbComponent.Type == AbsorbType.DeepFryer
                                     || absorbComponent.Type == AbsorbType.Wok;
            return reactiveProperty;
        });

        base.Initialize(eventSystem, poolManager); 
    }
}
