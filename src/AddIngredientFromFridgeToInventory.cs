/*
 * Carries an inventory entity, an ingredient prefab and an array of target entities together as
 * one value, all set by the constructor.
 */
using AlphaECS;
using UniRx;
using UnityEngine;

public class AddIngredientFromFridgeToInventory
{
    public IEntity Inventory;
    public GameObject IngredientPrefab;
    public IEntity[] Targets;

    public AddIngredientFromFridgeToInventory(IEntity inventory, GameObject ingredientPrefab, IEntity[] targets)
    {
        Inventory = inventory;
        IngredientPrefab = ingredientPrefab;
        Targets = targets;
    }
}
