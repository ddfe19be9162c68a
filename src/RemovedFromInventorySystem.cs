/*
 * Hides and unlinks an inventory's item container when one of its pieces is used up, and defers
 * destroying removed objects until a cache flush is requested. Five events carrying an ingredient
 * collection are merged into one stream, and WillRemoveEvent does the same container check against
 * its WillRemove list. WillRemoveEvent also keeps Cache up to date between flushes.
 * RemoveCacheEvent destroys whatever Cache holds and empties it. All three subscriptions end when
 * Disposer is disposed.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using System.Collections.Generic;

public class RemovedFromInventorySystem : SystemBehaviour
{
    /// <summary>
    /// Entities that have an InventoryComponent; the group is created in Initialize, so OnEnable
    /// must run after it.
    /// </summary>
    IGroup InventoryEntities;
    /// <summary>
    /// Objects that are queued for destruction and only destroyed when a RemoveCacheEvent arrives.
    /// </summary>
    public List<GameObject> Cache = new List<GameObject>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        InventoryEntities = CreateGroup(typeof(InventoryComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        EventSystem.OnEvent<AddToDishEvent>().Select(x => x.Ingredients).Merge(EventSystem.OnEvent<BlenderSpeedChangedAboveZeroEvent>().Select(x => x.Ingredients)).
            Merge(EventSystem.OnEvent<BlenderMushAdded>().Select(x => x.Ingredients)).Merge(EventSystem.OnEvent<PizzaInTheOven>().Select(x => x.Ingredients)).
            Merge(EventSystem.OnEvent<AddToTrashBin>().Select(x => x.Ingredients)).Subscribe(x =>
            {
                // The component list is copied first, so the loops below work on a fixed list.
                var listOfInventories = InventoryEntities.Entities.Select(y => y.GetComponent<InventoryComponent>()).ToList();

                foreach (var inventory in listOfInventories)
                {
                    if (inventory.ItemContainer.Value == null)
                    {
                        continue;
                    }
                    foreach (var entity in inventory.ItemContainer.Value.Pieces)
                    {
                        if (entity == null)
                        {
                            continue;
                        }
                        // A piece is matched only through the first transform of its view; a piece
                        // whose first transform is null is skipped.
                        var go = entity.GetComponent<ViewComponent>().Transforms[0];
                        if (go == null)
                        {
                            continue;
                        }
                        // When any piece matches, the container is deactivated and set to null.
                        // The break leaves only this inventory's piece loop, so the remaining
                        // inventories are still checked.
                        if (x.Contains(go) && inventory.ItemContainer.Value != null)
                        {
                            inventory.ItemContainer.Value.gameObject.SetActive(false);
                            inventory.ItemContainer.Value = null;
                            break;
                        }
                    }
                }
            }).AddTo(Disposer);
        EventSystem.OnEvent<WillRemoveEvent>().Subscribe(e =>
        {
            // Removals are applied before stays. An object listed in both WillRemove and WillStay
            // in one event therefore ends up out of Cache.
            foreach (var go in e.WillRemove)
            {
                if (go == null)
                {
                    continue;
                }
                // The Contains check keeps duplicates out, so each object is destroyed at most
                // once per flush.
                if (!Cache.Contains(go))
                {
                    Cache.Add(go);
                }
            }
            foreach (var go in e.WillStay)
            {
                if (go == null)
                {
                    continue;
                }
                if (Cache.Contains(go))
                {
                    Cache.Remove(go);
                }
            }
            var listOfInventories = InventoryEntities.Entities.Select(y => y.GetComponent<InventoryComponent>()).ToList();

            foreach (var inventory in listOfInventories)
            {
                if (inventory.ItemContainer.Value == null)
                {
                    continue;
                }
                foreach (var entity in inventory.ItemContainer.Value.Pieces)
                {
                    if (entity == null)
                    {
                        continue;
                    }
                    var go = entity.GetComponent<ViewComponent>().Transforms[0];
                    if (go == null)
                    {
                        continue;
                    }
                    // This matches on the piece's GameObject, while the merged-event handler
                    // matches on its transform.
                    if (e.WillRemove.Contains(go.gameObject) && inventory.ItemContainer.Value != null)
                    {
                        inventory.ItemContainer.Value.gameObject.SetActive(false);
                        inventory.ItemContainer.Value = null;
                        break;
                    }
                }
            }

        }).AddTo(Disposer);
        EventSystem.OnEvent<RemoveCacheEvent>().Subscribe(e =>
        {
            for (var i = Cache.Count - 1; i >= 0; i--)
            {
                // An entry destroyed elsewhere is skipped; the Clear below drops it with the rest.
                if (Cache[i] == null)
                {
                    continue;
                }
                Object.Destroy(Cache[i]);
            }
            // Clearing the list after the loop also drops entries that were already null.
            Cache.Clear();
        }).AddTo(Disposer);
    }
}
