/*
 * Keeps a list of every dish part that has a BoxCollider. Whenever a part's selection flag changes
 * while the stream reports food ready, it finds the first selected part and assigns it, or null,
 * as SelectedFood on every seated customer's eater. The list follows the group's entity order so
 * removals can use the group index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class FeedingSystem: SystemBehaviour
{
    private List<DishPartComponent> dishPartComponents = new List<DishPartComponent>();
    private bool FoodSelected;
    private RaycastHit hitInfo = new RaycastHit();
    private AlphaECS.Group DishParts;
    private DishPartComponent SelectedDish;
    BoxCollider box;

    [Inject] StreamSystem StreamSystem { get; set; }
    [Inject] SeatedCustomers SeatedCustomers { get; set; }


    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager,
        AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DishParts = CreateGroup(new Type[] {typeof(DishPartComponent), typeof(BoxCollider)});
    }

    public override void OnEnable()
    {
        base.OnEnable();

        DishParts.OnAdd().Subscribe(
            entity =>
            {
                var dish = entity.GetComponent<DishPartComponent>();
                var boxCollider = entity.GetComponent<BoxCollider>();

                dishPartComponents.Add(dish);

                dish.IsSelected
                    .DistinctUntilChanged()
                    .Subscribe(isSelected =>
                    {
                        // Selection changes before StreamSystem reports food ready are ignored and
                        // leave the eaters' selection unchanged.
                        if (!StreamSystem.FoodReady)
                            return;

                        FoodSelected = dishPartComponents.Any(dpc => dpc.IsSelected.Value);

                        if (FoodSelected == false)
                        {
                            SelectedDish = null;
                            box = null;
                        }
                        else
                        {
                            // If several parts are selected, the earliest one added to the list
                            // wins.
                            SelectedDish = dishPartComponents.Where(dpc => dpc.IsSelected.Value).FirstOrDefault();

                            box = boxCollider;
                        }

                        // Every seated customer gets the same selection, which EatingSystem then
                        // tracks per eater.
                        SeatedCustomers.Entities.ForEachRun(e =>
                        {
                            if (SelectedDish == null)
                            {
                                e.GetComponent<EaterComponent>().SelectedFood.Value = null;
                            }
                            else
                            {
                                e.GetComponent<EaterComponent>().SelectedFood.Value = SelectedDish;
                            }
                        });
                    }).AddTo(Disposer).AddTo(dish.Disposer);
            }
        ).AddTo(Disposer);


        DishParts.OnPreRemove().Subscribe(entity =>
        {
            // The group index is read before removal and matches the list position, because parts
            // are appended in add order.
            var index = DishParts.Entities.IndexOf(entity);
            dishPartComponents.RemoveAt(index);
        }).AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        dishPartComponents.Clear();
    }
}
