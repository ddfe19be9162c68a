/*
 * Groups entities carrying a DishComponent and offers a lookup for the first dish held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;

public class DishEntities : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(DishComponent)
        };

        base.Initialize(eventSystem, poolManager);
    }

    /// <summary>
    /// Returns the DishComponent of the first entity in Entities, or null when the group is empty;
    /// with several dishes, Entities' order picks one.
    /// </summary>
    public DishComponent GetDishAsync()
    {
        return Entities.Select(x => x.GetComponent<DishComponent>()).FirstOrDefault();
    }
}
