/*
 * Groups entities carrying an OvenComponent and offers a lookup for the first oven held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;

public class OvenEntities : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(OvenComponent)
        };

        base.Initialize(eventSystem, poolManager);
    }

    /// <summary>
    /// Returns the first entity's OvenComponent, or null when no oven entity is in the group; with
    /// several ovens, Entities' order picks one.
    /// </summary>
    public OvenComponent GetOven()
    {
        return Entities.Select(x => x.GetComponent<OvenComponent>()).FirstOrDefault();
    }
}
