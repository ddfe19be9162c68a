/*
 * Empties every inventory entity when a dish is finished being eaten, when the step stage changes
 * to Step.None, or when data is reset. Each of the three event streams is mapped to true and
 * merged, so one handler runs for any of them. The handler walks the injected inventory group,
 * destroys the container's piece objects and the container itself when present, then nulls the
 * prefab and clears the item collections. The subscription is added to Disposer so it ends with
 * the system.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using Zenject;

namespace Patch
{
    public class ClearInventorySystem : SystemBehaviour
    {
        public ClearInventorySystem()
        {
        }

        [Inject]
        private InventoryEntities InventoriesEntities { get; set; }

        public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, 
            GroupFactory groupFactory)
        {
            base.Initialize(eventSystem, poolManager, groupFactory);
        }
        
        public override void OnEnable()
        {
            base.OnEnable();
            
            EventSystem
                .OnEvent<FinishedEatingDishEvent>()
                .Select(_ => true)
                .Merge(EventSystem
                    .OnEvent<StepStageChangedEvent>()
                    .Where(e => e.State.Step == Step.None)
                    .Select(_ => true))
                .Merge(EventSystem
                    .OnEvent<ResetDataEvent>()
                    .Select(_ => true))
                .Subscribe(a =>
                {
                    // The group's current entities are read each time an event fires, so entities
                    // added later are included on the next event.
                    for (var i = 0; i < InventoriesEntities.Entities.Count; i++)
                    {
                        var inventoryComponent = InventoriesEntities.Entities[i].GetComponent<InventoryComponent>();
                        // Game objects are destroyed only when a container exists and has a
                        // prefab; the item data below is cleared either way.
                        if (inventoryComponent.ItemContainer.Value != null && inventoryComponent.ItemContainer.Value.Prefab != null)
                        {
                            // Takes the first transform of each piece's view, skips null ones, and
                            // passes their game objects to DestroyUtilities.Destroy as a coroutine
                            // with 0f. ToList builds the list now, before the container is
                            // destroyed on the next line.
                            StartCoroutine(DestroyUtilities.Destroy(inventoryComponent.ItemContainer.Value.Pieces
                                .Select((p) => p.GetComponent<ViewComponent>().Transforms[0])
                                .Where(t => t != null)
                                .Select(t => t.gameObject)
                                .ToList(), 0f));
                            
                            Destroy(inventoryComponent.ItemContainer.Value.gameObject);
                        }

                        // These resets run for every inventory, including ones with no container.
                        inventoryComponent.ItemPrefab.Value = null;
                        
                        inventoryComponent.SerializedItems.Clear();
                        inventoryComponent.ItemData.Clear();
                        inventoryComponent.ItemEntities.Clear();
                    }
                })
                .AddTo(Disposer);
        }
    }
}
