/*
 * Carries an inventory entity, an array of entities and a mush prefab, stored by the constructor
 * exactly as given.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class AddMushToInventory
{
    public IEntity[] Entities;
    public IEntity Inventory;
    public GameObject MushPrefab;

    public AddMushToInventory(IEntity inventory, IEntity[] entities, GameObject mushPrefab)
    {
        Inventory = inventory;
        Entities = entities;
        MushPrefab = mushPrefab;
    }
}
