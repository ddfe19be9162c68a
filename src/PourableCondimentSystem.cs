/*
 * Spawns a condiment prefab on dishes when a flavoured pourer finishes pouring. Entities with both
 * PourComponent and DragComponent are inspected one frame after joining their group. Those with at
 * least one of the spicy, pepper, sour or salty components subscribe to their pour state. On
 * completion, each matching dish gets a prefab instance with flavour levels copied from the
 * pourer, and a CondimentAddedRecord is published for it.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class PourableCondimentSystem : SystemBehaviour
{
    public GameObject PourableCondimentPrefab;

    private IGroup Dishes;
    private IGroup Pourers;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Dishes = CreateGroup(typeof(DishComponent));
        Pourers = CreateGroup(typeof(PourComponent), typeof(DragComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Pourers
           .OnAdd()
           .DelayFrame(1)
           .Subscribe((entity) =>
           {
               var pour = entity.GetComponent<PourComponent>();
               var drag = entity.GetComponent<DragComponent>();

               var spicy = entity.GetComponent<SpicyComponent>();
               var pepper = entity.GetComponent<PepperComponent>();
               var sour = entity.GetComponent<SourComponent>();
               var salty = entity.GetComponent<SaltyComponent>();

               // A pourer with none of the four flavour components gets no subscription at all.
               if (spicy == null && pepper == null && sour == null && salty == null)
               {
                   return;
               }

               pour.State
                   .DistinctUntilChanged()
                   .Where((PourState state) => state == PourState.Completed)
                   .Subscribe((PourState _) =>
                   {
                       Dishes.Entities
                           .Select((IEntity e) => e.GetComponent<DishComponent>())
                           .Where((DishComponent dc) => dc.Ingredients.Contains(drag.HitObject.Value.transform) ||
                                                        dc.transform.parent == drag.HitObject.Value.transform ||
                                                        drag.draggerMask.Contains(drag.HitObject.Value.layer))
                           .ForEachRun((DishComponent dc) =>
                           {
                               // The instance is parented to the dish's transform, and only the
                               // flavour components present on the pourer are copied to it.
                               var instance = PrefabFactory.Instantiate(PourableCondimentPrefab, dc.transform);

                               if (spicy != null)
                               {
                                   instance.GetComponent<SpicyComponent>().Level = spicy.Level;
                               }

                               if (pepper != null)
                               {
                                   instance.GetComponent<PepperComponent>().Level = pepper.Level;
                               }

                               if (sour != null)
                               {
                                   instance.GetComponent<SourComponent>().Level = sour.Level;
                               }

                               if (salty != null)
                               {
                                   instance.GetComponent<SaltyComponent>().Level = salty.Level;
                               }

                               EventSystem.Publish(new CondimentAddedRecord(instance));
                           });
                   })
                   .AddTo(Disposer)
                   .AddTo(pour.Disposer);
           })
           .AddTo(Disposer);
    }
}
