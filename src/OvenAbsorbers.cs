/*
 * Collects entities whose AbsorbComponent has Type Oven. The predicate stores one comparison, made
 * when it runs, in a new ReactiveProperty that nothing here updates when Type later changes.
 */
using System;
using AlphaECS;
using UniRx;
using System.Collections.Generic;




public class OvenAbsorbers : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(AbsorbComponent)
        };

        Func<IEntity, ReactiveProperty<bool>> predicateFunction = e =>
        {
            var absorbComponent = e.GetComponent<AbsorbComponent>();
            return new ReactiveProperty<bool> { Value = absorbComponent.Type == AbsorbType.Oven };
        };
        Predicates.Add(predicateFunction);

        base.Initialize(eventSystem, poolManager);
    }
}
