/*
 * Once the first launched event arrives on the utilities stream, one frame after enabling, the
 * system loads the single and composite data proxies from Resources and marks them all locked. It
 * then links each composite to its members in both directions. Unlocking a composite unlocks its
 * members, and a composite's state follows whether all its non-null members are unlocked. Last,
 * composites bought through IAP are unlocked, and on the Amazon platform every composite is
 * unlocked. Those unlocks then spread down to the members through the links.
 */
using AlphaECS;
using AlphaECS.Unity;
using AlphaECS.Unity.Factories;
using DRATEREX.Deploy.Platforms;
using DRATEREX.Deploy.Runtime;
using UniRx;
using UnityEngine;
using IAP = DRATEREX.IAP.IAP;
using System;
using System.Collections.Generic;
using System.Linq;
using ModestTree;

public class IAPSetupSystem : SystemBehaviour
{
	/// <summary>
	/// Each purchase ID is this prefix followed by the composite's Id as a string.
	/// </summary>
	public const string DPIAPItemIDPrefix = "com.zenletix.restaurant3.";

    public List<DataProxy> dataProxies = new List<DataProxy>();
    public List<DataProxy> compositeDataProxies = new List<DataProxy>();

    [Zenject.Inject]
    private StreamSystem StreamSystem { get; set; }
    public override void OnEnable()
    {
        base.OnEnable();

        Observable.NextFrame().Subscribe(_ =>
        {
            // FirstOrDefault takes only the first launched event, so loading and wiring happen
            // once per enable.
            StreamSystem.UtilitiesAndModulesStream
                .Where(e => e.Launched)
                .FirstOrDefault()
                .Subscribe(e =>
                {
                    dataProxies = Resources.LoadAll<DataProxy>("DataProxies").ToList();
                    compositeDataProxies = Resources.LoadAll<DataProxy>("CompositeDataProxies").ToList();

                    // The reset comes before any links are wired, so these false values start no
                    // cascade.
                    dataProxies.ForEach(dataProxy => dataProxy.HasUnlocked.Value = false);
                    compositeDataProxies.ForEach(compositeDataProxy => compositeDataProxy.HasUnlocked.Value = false);

                    compositeDataProxies.ForEach(compositeDataProxy =>
                    {
                        // This link only pushes true downward. Locking a composite never relocks
                        // its members, and members that are already unlocked are left alone.
                        compositeDataProxy.HasUnlocked
                        .DistinctUntilChanged()
                        .Subscribe(hasUnlocked =>
                        {
                            compositeDataProxy.DataProxies
                                .Where(dataProxy => dataProxy != null)
                                .ForEach(dataProxy =>
                                {
                                    if (!dataProxy.HasUnlocked.Value)
                                    {
                                        if (hasUnlocked)
                                        {
                                            dataProxy.HasUnlocked.Value = true;
                                        }
                                    }
                                });
                        }).AddTo(Disposer);
                    });

                    compositeDataProxies.ForEach(compositeDataProxy =>
                    {
                        // Pulls state back up: the bundle is unlocked exactly when all members
                        // are. Here too null members are skipped.
                        var hasUnlockeds = compositeDataProxy.DataProxies.Where(dp => dp != null).Select(dp => dp.HasUnlocked.DistinctUntilChanged());
                        // Merging the members' streams runs the check below whenever any member
                        // changes. A composite with no non-null members has nothing to merge, so
                        // the check never runs for it.
                        var obs = Observable.Merge(hasUnlockeds);

                        obs.Subscribe(_1 =>
                        {
                            // Example: members A unlocked and B locked gives a composite set to
                            // false if it was true. Once B unlocks, All is true and the composite
                            // becomes true.
                            if (compositeDataProxy.DataProxies.Where(dp => dp != null).All(dp => dp.HasUnlocked.Value) && !compositeDataProxy.HasUnlocked.Value)
                                compositeDataProxy.HasUnlocked.Value = true;
                            else if (compositeDataProxy.DataProxies.Where(dp => dp != null).Any(dp => !dp.HasUnlocked.Value) && compositeDataProxy.HasUnlocked.Value)
                                compositeDataProxy.HasUnlocked.Value = false;

                        }).AddTo(Disposer);
                    });

                    // Any composite whose prefixed ID has been bought is unlocked, and the link
                    // above then unlocks its members.
                    compositeDataProxies
                    .Where(compositeDataProxy => IAP.HasPurchasedItem(DPIAPItemIDPrefix + compositeDataProxy.Id.AsString()))
                    .ForEach(compositeDataProxy =>
                    {
                        compositeDataProxy.HasUnlocked.Value = true;
                    });
                    
                    var platform = BuildChecker.GetPlatform();
                    // The check compares exact types, so a subclass of Amazon would not match.
                    if (platform.GetType() == typeof(Amazon))
                    {
                        compositeDataProxies.ForEach(dataProxy => dataProxy.HasUnlocked.Value = true);
                    }
                }).AddTo(Disposer);
        }).AddTo(Disposer);
    }
}
