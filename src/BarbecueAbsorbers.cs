/*
 * Collects entities whose AbsorbComponent has Type BBQ. The predicate wraps one comparison, made
 * when it runs, in a new ReactiveProperty that nothing here ties to later changes of Type.
 */
using System;
using AlphaECS;
using UniRx;
using System.Collections.Generic;




public class BarbecueAbsorbers : Group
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
            return new ReactiveProperty<bool> { Value = absorbComponent.Type == AbsorbType.BBQ };
        };
        Predicates.Add(predicateFunction);

        base.Initialize(eventSystem, poolManager);
    }
}
