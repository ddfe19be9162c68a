/*
 * Resets dishes when a toggle turns on. Each entity with both ResetDishComponent and StageToggle
 * is watched, and each time its isOn value turns true, a coroutine destroys the dish ingredients
 * and dish parts, one object per frame. The toggle is set back to off on the next frame.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;

public class ResetDishSystem : SystemBehaviour
{
#pragma warning disable 0649
    [Inject]
    public DishEntities DishEntities { get; set; }
#pragma warning restore 0649

    private IGroup DishPartEntities;
    private IGroup ResetDishEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DishPartEntities = CreateGroup(typeof(DishPartComponent));
        // Only entities with both components are watched.
        ResetDishEntities = CreateGroup(typeof(ResetDishComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ResetDishEntities.OnAdd().Subscribe(entity =>
        {
            var resetDish = entity.GetComponent<ResetDishComponent>();
            var toggle = entity.GetComponent<StageToggle>();

            // Only changes to true pass, because DistinctUntilChanged drops repeats and Where
            // keeps true values. A toggle switched on, reset on the next frame, and switched on
            // again runs the reset each time.
            toggle.isOn.DistinctUntilChanged().Where(b => { bool a = true; return b == a; }).Subscribe((_) =>
            {
                StartCoroutine(ResetDishAsync());

                //toggle.IsOn = false delayed by one frame so the next step does not get executed by accident
                //e.g. Step1 > Part3 > Ingredient1    Toggle     Step2 > Part4 > Ingredient2
                //Actual result Step3 > Part5 > Ingredient3
                Observable.NextFrame().Subscribe(__ => toggle.IsOn = false).AddTo(Disposer).AddTo(resetDish.Disposer);
            }).AddTo(Disposer).AddTo(resetDish.Disposer);
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Takes snapshots of both lists before destroying anything, then destroys each non-null dish
    /// ingredient, then each dish part, yielding after every destroy. For example, two dishes with
    /// three ingredients each plus four parts take ten frames.
    /// </summary>
    private IEnumerator ResetDishAsync()
    {
        //set to null so we don't get undesirable error messages from starting a coroutine on a deactivated game object
        List<DishPartComponent> dishPartList = null;
        List<DishComponent> dishList = null;

        if (DishPartEntities != null)
        {
            dishPartList = DishPartEntities.Entities.Select(entity => entity.GetComponent<DishPartComponent>()).ToList();
        }
        if (DishEntities != null)
        {
            dishList = DishEntities.Entities.Select(entity => entity.GetComponent<DishComponent>()).ToList();
        }

        if (dishList != null)
        {
            for (int i = 0; i < dishList.Count; i++)
            {
                // Ingredients are read by index from each dish's Ingredients list, and null
                // entries are skipped without a yield.
                for (int j = 0; j < dishList[i].Ingredients.Count; j++)
                {
                    Transform ingredient = dishList[i].Ingredients[j];
                    if (ingredient != null)
                    {
                        Destroy(ingredient.gameObject);
                        yield return null;
                    }
                }
            }
        }
        if (dishPartList != null)
        {
            // Dish parts come from the snapshot, so parts added during the coroutine are not
            // destroyed in this run.
            for (int i = 0; i < dishPartList.Count; i++)
            {
                Destroy(dishPartList[i].gameObject);
                yield return null;
            }
        }
    }
}
