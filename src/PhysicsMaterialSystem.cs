/*
 * Swaps the physic material of colliders inside an effector's trigger area and puts the old one
 * back when they leave or the area is disabled. For each PhysicsMaterialEffectorComponent, trigger
 * enter caches the collider's prior material and applies the effector's PhysicMaterial. Trigger
 * exit restores that material and forgets the collider. Disabling the trigger area restores every
 * cached collider and clears the cache. The cache is one dictionary shared by all effectors.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class PhysicsMaterialSystem : SystemBehaviour
{
    private IGroup PhysicsMaterialEffectors;

    /// <summary>
    /// Keyed by collider. A collider already present is ignored by every effector's enter handler
    /// until its entry is removed.
    /// </summary>
    private Dictionary<Collider, PhysicMaterial> CachedValues = new Dictionary<Collider, PhysicMaterial>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        PhysicsMaterialEffectors = CreateGroup(typeof(PhysicsMaterialEffectorComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        PhysicsMaterialEffectors.OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var physicsMaterialEffector = entity.GetComponent<PhysicsMaterialEffectorComponent>();

                physicsMaterialEffector.TriggerArea
                    .OnTriggerEnterAsObservable()
                    .Subscribe((Collider collider) =>
                    {
                        if (CachedValues.ContainsKey(collider)) return;
                        // The layer filter runs after the cache check, so colliders on other
                        // layers are never cached.
                        if (!physicsMaterialEffector.Layers.Contains(collider.gameObject.layer)) return;

                        CachedValues.Add(collider, collider.material);

                        collider.sharedMaterial = physicsMaterialEffector.PhysicMaterial;
                    })
                    .AddTo(Disposer)
                    .AddTo(physicsMaterialEffector.Disposer);


                physicsMaterialEffector.TriggerArea
                    .OnTriggerExitAsObservable()
                    .Subscribe((Collider collider) =>
                    {
                        if (!CachedValues.ContainsKey(collider)) return;

                        // Restores only if the collider still uses this effector's material, so a
                        // material set elsewhere in the meantime is left alone. The entry is
                        // removed either way.
                        if (collider.sharedMaterial == physicsMaterialEffector.PhysicMaterial)
                        {
                            collider.sharedMaterial = CachedValues[collider];
                        }

                        CachedValues.Remove(collider);
                    })
                    .AddTo(Disposer)
                    .AddTo(physicsMaterialEffector.Disposer);


                physicsMaterialEffector.TriggerArea
                    .OnDisableAsObservable()
                    .Subscribe((Unit _) =>
                    {
                        foreach (var item in CachedValues)
                        {
                            // Destroyed colliders compare equal to null in Unity and are skipped.
                            if (item.Key == null) continue;

                            if (item.Key.sharedMaterial == physicsMaterialEffector.PhysicMaterial)
                            {
                                item.Key.sharedMaterial = CachedValues[item.Key];
                            }
                        }

                        // Clears the whole shared cache, including entries for colliders that were
                        // not restored here.
                        CachedValues.Clear();
                    })
                    .AddTo(Disposer)
                    .AddTo(physicsMaterialEffector.Disposer);
            })
            .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
