using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;

public class CurrentCustomers : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(CharacterComponent),
            typeof(CustomerComponent),
            typeof(EaterComponent),
        };

        Func<IEntity, ReactiveProperty<bool>> predicateFunction = e => {
            var characterComponent = e.GetComponent<CharacterComponent>();
            // Membership follows the character state live; it covers every state from
            // Waiting through Feeding, so reordering CharacterState changes who counts.
            return characterComponent.State.DistinctUntilChanged().Select(state => state >= CharacterState.Waiting && state <= CharacterState.Feeding).ToReactiveProperty();
        };
        Predicates.Add(predicateFunction);

        base.Initialize(eventSystem, poolManager);
    }
}
