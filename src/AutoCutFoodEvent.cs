using AlphaECS;
using UnityEngine;

/// <summary>
/// Event payload: the inventory a slice machine cut food from, the cut pieces to put back into it,
/// and the prefab of the food.
/// </summary>
public class AutoCutFoodEvent
{
    public IEntity Inventory;
    public IEntity[] Entities;
    public GameObject Prefab;

    public AutoCutFoodEvent(IEntity inventory, IEntity[] entities, GameObject prefab)
    {
        Inventory = inventory;
        Entities = entities;
        Prefab = prefab;
    }
}
