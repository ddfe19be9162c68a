using System;
using System.Collections.Generic;
using AlphaECS;
using UniRx;
using UnityEngine;

/// <summary>
/// Groups customers that are eating or about to leave and have an Animator.
/// </summary>
public class SeatedCustomers : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(CharacterComponent),
            typeof(CustomerComponent),
            typeof(EaterComponent),
            typeof(Animator)
        };

        // Relies on CharacterState declaration order: every state from Sitting through Leaving,
        // inclusive, counts as seated. Reordering the enum changes who is in this group.
        Predicates.Add(e => {
            var characterComponent = e.GetComponent<CharacterComponent>();
            var seated = characterComponent.State
                .DistinctUntilChanged()
                .Select(state => state >= CharacterState.Sitting && state <= CharacterState.Leaving)
                .ToReactiveProperty();
            return seated;
        });

        base.Initialize(eventSystem, poolManager);
    }
}
