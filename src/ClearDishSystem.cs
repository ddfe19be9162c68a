/*
 * Clears the current dishes. Only the first entity with ClearDishComponent and StageToggle is
 * handled. When its toggle turns on, one frame later it switches on every reset-dish toggle,
 * destroys the view object of every dish entity, and switches itself off on the next frame. The
 * same toggle is also turned on when navigation returns to Step.None or when an inventory undo is
 * canceled.
 */
using UnityEngine;
using System.Linq;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class ClearDishSystem : SystemBehaviour
{
    [Inject]
    public StreamSystem StreamSystem { get; set; }

    [Inject]
    public DishEntities DishEntities { get; set; }

    IGroup DestroyDishEntities;
    IGroup ResetDishEntities;

    [Inject]
    StageNavigationEntities StageNavigationEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DestroyDishEntities = CreateGroup(typeof(ClearDishComponent), typeof(StageToggle));
        ResetDishEntities = CreateGroup(typeof(ResetDishComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        DestroyDishEntities.OnAdd().First().Subscribe(entity => {
            var destroyDish = entity.GetComponent<ClearDishComponent>();
            var toggle = entity.GetComponent<StageToggle>();

            // DelayFrame(1) runs the clearing one frame after the toggle turns on; the Where keeps
            // only true values.
            toggle.isOn.DistinctUntilChanged().Where(b => b == true).DelayFrame(1).Subscribe(useless => {
                // Reset du toggle
                ResetDishEntities.Entities.Select(x => x.GetComponent<StageToggle>()).ForEachRun(x => x.IsOn = true);

                //gestion du dish
                for (int i = 0; i < DishEntities.Entities.Count; i++) {
                    var dish = DishEntities.Entities[i].GetComponent<ViewComponent>();
                    Object.Destroy(dish.Transforms[0].gameObject);
                }

                

                // Reset du toggle
                Observable.NextFrame().Subscribe(_ => {
                    toggle.IsOn = false;
                }).AddTo(Disposer).AddTo(destroyDish.Disposer);

            }).AddTo(Disposer).AddTo(destroyDish.Disposer);

            // Both triggers go through the toggle, so the actual clearing always follows the
            // delayed path above.
            StageNavigationEntities.CurrentStepStage.DistinctUntilChanged().Where(x => x.Step == Step.None)
                .Select(_ => true)
                .Merge(
                // On clear également s'il vien d'un événement d'annulation de la sauce/Rice
                EventSystem.OnEvent<UndoInventoryCanceledEvent>()
                    .Select(_ => true))
                .Subscribe(_ => {
                    toggle.IsOn = true;
                }).AddTo(Disposer);
        }).AddTo(Disposer);
        
    }
}
