/*
 * Auto-cuts a single-piece outside food with the slicer knife when a dragged inventory item is
 * released while the pointer is over a slice machine. Slice-machine pointer enter and exit streams
 * set one shared isEnter flag. Each inventory's drag target stream compares each new target with
 * lastTarget, the one before it. A change from a non-null target to null counts as the release. On
 * that change, the active food held in the inventory's ItemContainer is looked up, slicing events
 * are published, and the container and piece objects are destroyed.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Valid in Auto Mode
/// </summary>
public class AutoCutFoodSystem : SystemBehaviour
{
    [Inject]
    InventoryEntities InventoryEntities { get; set; }

    IGroup SliceMachineEntities;
    /// <summary>
    /// One flag shared by every slice machine, so whichever machine last raised enter or exit
    /// decides its value.
    /// </summary>
    private bool isEnter;
    /// <summary>
    /// Updated after every distinct target, even while isEnter is false, so at a release it still
    /// holds the target from before the drop.
    /// </summary>
    GameObject lastTarget;
    IGroup OutsideFoodEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        SliceMachineEntities = CreateGroup(typeof (SliceMachineComponent));
        OutsideFoodEntities = CreateGroup(typeof(OutsideFoodComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        SliceMachineEntities.OnAdd().Subscribe(entity =>
        {
            var cachedIngredients = entity.GetComponent<SliceMachineComponent>();

            // Each subscription is added to both the system's Disposer and the machine component's
            // Disposer, so disposing either one ends it.
            cachedIngredients.OnPointerEnterAsObservable().Subscribe(_ => { isEnter = true; }).AddTo(Disposer).AddTo(cachedIngredients.Disposer);
            cachedIngredients.OnPointerExitAsObservable().Subscribe(_ => { isEnter = false; }).AddTo(Disposer).AddTo(cachedIngredients.Disposer);
        }).AddTo(Disposer);

        InventoryEntities.OnAdd().Subscribe(entity =>
        {
            var inventory = entity.GetComponent<InventoryComponent>();
            var dragComponent = entity.GetComponent<DragComponent>();
            // DistinctUntilChanged drops repeated values, so a second null after a null cannot
            // start another cut.
            dragComponent.Target.DistinctUntilChanged().Subscribe(x =>
            {
                if (isEnter)
                {
                    if (x == null && lastTarget != null)
                    {
                        // Only an active food object that is the inventory's current ItemContainer
                        // value matches; if none matches, FirstOrDefault yields null and nothing
                        // is cut.
                        var food = OutsideFoodEntities.Entities.Select(y => y.GetComponent<OutsideFoodComponent>()).Where(y => y.gameObject.activeSelf &&
                                               y == inventory.ItemContainer.Value).FirstOrDefault();
                        // Food that is already split into several pieces is skipped.
                        if (food != null && food.Pieces.Count == 1)
                        {
                            var piece = food.Pieces[0];
                            var sliceable = piece.GetComponent<FixedSliceableComponent>();
                            sliceable.IsSlice = true;
                            sliceable.CutKnife = KnifeType.Slicer;
                            // The cut point is the world position of the piece view's first
                            // transform.
                            sliceable.CutPoint = piece.GetComponent<ViewComponent>().Transforms.First().position;
                            EventSystem.Publish(new FixedSliceStart(new[] {piece}));
                            EventSystem.Publish(new AutoCutFoodEvent(entity, new[] {piece, piece, piece, piece, piece}, food.Prefab));
                            // Unity defers Destroy to the end of the frame, so the piece published
                            // above is still usable by handlers running in this frame.
                            Object.Destroy(inventory.ItemContainer.Value.gameObject);
                            Object.Destroy(sliceable.gameObject);
                        }
                    }
                }

                lastTarget = x;
            }).AddTo(Disposer).AddTo(dragComponent.Disposer);
        }).AddTo(Disposer);
    }
}
