/*
 * Raises the drag offset of inventory entities by 0.1 on the y axis when lettuce is dragged from
 * outside, and restores it for any other food. For each inventory entity added, the DragOffset at
 * that moment is kept as a base. Both outside-drag start events are then merged and filtered to
 * dragged entities that have a FoodTypeComponent. The inner subscription is tied to both the
 * system's Disposer and the drag component's Disposer, so it ends when either is disposed.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using Zenject;

namespace Patch
{
    public class DragOutsideOffsetSystem : SystemBehaviour
    {
        public DragOutsideOffsetSystem()
        {
        }

        [Inject]
        public InventoryEntities InventoryEntities { get; set; }

        public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager,
            GroupFactory groupFactory)
        {
            base.Initialize(eventSystem, poolManager, groupFactory);
        }

        public override void OnEnable()
        {
            base.OnEnable();

            InventoryEntities.OnAdd()
                .Subscribe(entity =>
                {
                    var dragComponent = entity.GetComponent<DragComponent>();

                    // The offset is read once per entity, so repeated lettuce drags always give
                    // base plus 0.1 instead of stacking; a base of (0, 0.5, 0) gives (0, 0.6, 0)
                    // every time.
                    var offset = dragComponent.DragOffset;

                    // Each added inventory entity gets its own subscription, so one drag-start
                    // event updates the offset of every inventory.
                    EventSystem.OnEvent<DragOutsideStartNonInstantiate>()
                        .Select(e => e.Entity)
                        .Merge(EventSystem.OnEvent<DragOutsideStart>()
                            .Select(e => e.Entity))
                        .Where(draggedEntity => draggedEntity.HasComponent<FoodTypeComponent>())
                        .Subscribe((draggedEntity) =>
                        {
                            var foodComponent = draggedEntity.GetComponent<FoodTypeComponent>();

                            if(foodComponent.Type == FoodType.Lettuce)
                            {
                                dragComponent.DragOffset = offset + new UnityEngine.Vector3(0f, 0.1f, 0f);
                            }
                            else
                            {
                                // Resets to the stored base, undoing any earlier lettuce offset.
                                dragComponent.DragOffset = offset;
                            }
                        })
                        .AddTo(Disposer)
                        .AddTo(dragComponent.Disposer);
                })
                .AddTo(Disposer);
        }
    }
}
