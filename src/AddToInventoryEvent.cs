/*
 * Carries the data for moving pieces into inventories: AddToInventoryInfo bundles the target
 * inventory, the piece entities, a prefab, an outside food container and four flags into one
 * value. The two classes are event payloads, one empty and one carrying the added entities.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using DG.Tweening;

public struct AddToInventoryInfo
{
    public bool IsTween;
    public bool Overwrite;
    public bool IsSingleItem;
    public bool ShouldDestroy;
    public IEntity Inventory;
    public IEntity[] Entities;
    public GameObject Prefab;
    public OutsideFoodComponent OutsideFood;

    /// <summary>
    /// Calling new AddToInventoryInfo() with no arguments uses the struct's implicit constructor,
    /// not this one, so ShouldDestroy is false in that case.
    /// </summary>
    public AddToInventoryInfo(
        OutsideFoodComponent outsideFood = null,
        IEntity inventory = null, GameObject prefab = null,
        bool isTween = false, bool overwrite = false,
        bool isSingleItem = false, bool shouldDestroy = true)
    {
        OutsideFood = outsideFood;
        Inventory = inventory;
        Overwrite = overwrite;
        IsTween = isTween;
        Prefab = prefab;
        // Entities stays null here, which MapToInventory treats as moving every piece of the
        // container.
        Entities = null;
        IsSingleItem = isSingleItem;
        ShouldDestroy = shouldDestroy;
    }

    public AddToInventoryInfo(IEntity[] entities,
        OutsideFoodComponent outsideFood = null,
        IEntity inventory = null, GameObject prefab = null,
        bool isTween = false, bool overwrite = false,
        bool isSingleItem = false, bool shouldDestroy = true)
    {
        OutsideFood = outsideFood;
        Inventory = inventory;
        Overwrite = overwrite;
        Entities = entities;
        IsTween = isTween;
        Prefab = prefab;
        IsSingleItem = isSingleItem;
        ShouldDestroy = shouldDestroy;
    }
}

public class AddToInventoryWhenExitingToOverview { }

public class AddToInventoryEvent
{
    public IEntity[] Entities;
    public AddToInventoryEvent(params IEntity[] entities) { Entities = entities; }
}
