/*
 * Chooses which fridge shelf and food inventories to show from unlock state. Changes to the bundle
 * proxy, each of its child proxies and the vegetarian-mode proxy are merged into one stream. Each
 * emission recomputes an unlock level and copies one of the preset global inventories into the
 * shelf and food layouts. The veggie-mode stream from StreamSystem writes into the vegetarian-mode
 * proxy, which feeds back into the merged stream and triggers a recompute.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System;
using UnityEngine;
using Zenject;


public class FridgeInventorySystem : SystemBehaviour
{
	[Inject] private StreamSystem StreamSystem {get; set;}
    
	public DataProxy IAPBundleDataProxy;
    public DataProxy VegetarianModeDataProxy;
    public InventoryLayoutComponent FridgeFood;
    public InventoryLayoutComponent FridgeShelves;

    public GlobalInventoryReactiveProperty VegetarianLocked;
    public GlobalInventoryReactiveProperty VegetarianIncompleteUnlocked;
    public GlobalInventoryReactiveProperty VegetarianUnlocked;
    public GlobalInventoryReactiveProperty MeatLocked;
    public GlobalInventoryReactiveProperty MeatIncompleteUnlocked;
    public GlobalInventoryReactiveProperty MeatUnlocked;
    public GlobalInventoryReactiveProperty ShelvesLocked;
    public GlobalInventoryReactiveProperty ShelvesUnlocked;

	public override void Initialize(
        IEventSystem eventSystem,
        IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
	}

    public override void OnEnable()
    {
        base.OnEnable();

        // Unlock level: 1 means fully unlocked and 0 means locked. Any value in between selects
        // the incomplete-unlocked food inventories.
        var hasUnlocked = 0f;

        var merge = Observable.Merge(
            IAPBundleDataProxy.HasUnlocked.DistinctUntilChanged(),
            VegetarianModeDataProxy.HasUnlocked.DistinctUntilChanged()
        );

        // Each child proxy is merged in, so unlocking a single item also triggers a recompute.
        foreach (var dataProxy in IAPBundleDataProxy.DataProxies)
        {
            merge = Observable.Merge(merge, dataProxy.HasUnlocked.DistinctUntilChanged());
        }

        merge.Subscribe(hu =>
        {
            hasUnlocked = IAPBundleDataProxy.HasUnlocked.Value ? 1 : 0;

            if (hasUnlocked == 0)
            {
                // The loop stops at the first unlocked child, so count is only ever 0 or 1 and the
                // level is 0 or 1/N. With three children and one unlocked, the level is 1/3: the
                // food falls to an incomplete-unlocked inventory and the shelves stay locked.
                var count = 0;
                foreach (var dataProxy in IAPBundleDataProxy.DataProxies)
                {
                    if (dataProxy.HasUnlocked.Value)
                    {
                        count++;
                        break;
                    }
                }
                hasUnlocked = Mathf.Clamp01(count / (float)IAPBundleDataProxy.DataProxies.Count);
            }
            // Shelves unlock only at a level of exactly 1, so partial levels show the locked
            // shelves.
            if (hasUnlocked == 1)
            {
                FridgeShelves.Inventory.Value = ShelvesUnlocked.Value;
            }
            else
            {
                FridgeShelves.Inventory.Value = ShelvesLocked.Value;
            }
            if (hasUnlocked == 1 && VegetarianModeDataProxy.HasUnlocked.Value)
            {
                FridgeFood.Inventory.Value = VegetarianUnlocked.Value;
            }
            else if (hasUnlocked == 1 && !VegetarianModeDataProxy.HasUnlocked.Value)
            {
                FridgeFood.Inventory.Value = MeatUnlocked.Value;
            }
            else if (hasUnlocked == 0 && VegetarianModeDataProxy.HasUnlocked.Value)
            {
                FridgeFood.Inventory.Value = VegetarianLocked.Value;
            }
            else if (hasUnlocked == 0 && !VegetarianModeDataProxy.HasUnlocked.Value)
            {
                FridgeFood.Inventory.Value = MeatLocked.Value;
            }
            else if (VegetarianModeDataProxy.HasUnlocked.Value)
            {
                FridgeFood.Inventory.Value = VegetarianIncompleteUnlocked.Value;
            }
            else if (!VegetarianModeDataProxy.HasUnlocked.Value)
            {
                FridgeFood.Inventory.Value = MeatIncompleteUnlocked.Value;
            }

        }).AddTo(Disposer);

        StreamSystem.VeggieModeStream.Subscribe(e => VegetarianModeDataProxy.HasUnlocked.Value = e.Enabled).AddTo(Disposer);
    }
}
