/*
 * Moves ingredient pieces into inventories in response to cooking events. Each piece is stored as
 * a serialized entity with a type tag, and the inventory's drag groups are kept in order. OnEnable
 * merges many events into AddToInventoryInfo values. The handler picks the target inventories,
 * sorts them and filters them by container state, then either tweens pieces in one at a time or
 * maps them in a single step. MapToInventory pulls pieces out of the inventory's ItemContainer and
 * passes them to AddToInventory, which serializes each piece. On overwrite, RecoverItems then
 * parks or destroys stale views. SortInventory orders items as pieces, then slices, then grates,
 * and rebuilds the group sizes to match. Moved views are parked under this object, and a recipe
 * start destroys every child no inventory still references.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;



public class InventorySystem : SystemBehaviour {

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    private Camera Camera { get; set; }

    [Inject]
    public CameraEntities CameraEntities { get; set; }
    [Inject]
    private InventoryEntities InventoryEntities { get; set; }

    /// <summary>
    /// Passed to entity.Serialize as the component types to leave out when AddToInventory stores a
    /// piece.
    /// </summary>
    private Type[] ignorableTypes = new Type[] {
        typeof(ObservableDestroyTrigger),
        typeof(ObservableTriggerBase),
        typeof(InteractableComponent),
        typeof(NobleMuffins.TurboSlicer.Guts.ForwardPassAgent),
        typeof(BuoyancyComponent),
        typeof(AnimationEvents),
        typeof(ViewComponent),
        typeof(MeshRenderer),
        typeof(MeshFilter),
        typeof(GravityScaleComponent)
    };

    #region Inits

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable() {
        base.OnEnable();

        #region Observables


        // When a recipe starts, every child of this object is destroyed with zero delay unless it
        // is the first view transform of some inventory's item entity. This is where views parked
        // by MapToInventory and RecoverItems get removed.
        this.StreamSystem.RecipeStartedAndFaded
            .Where(e => e != null)
            .Subscribe(_ => {
                var toBeDestroyed = new List<GameObject>();
                List<Transform> toStay = new List<Transform>();
                foreach (var entity in InventoryEntities.Entities) {
                    var inventory = entity.GetComponent<InventoryComponent>();
                    if (inventory != null) {
                        if (inventory.ItemEntities != null && inventory.ItemEntities.Count > 0) {
                            foreach (var itemEntity in inventory.ItemEntities) {
                                var view = itemEntity.GetComponent<ViewComponent>();
                                if (view != null && view.Transforms[0] != null) {
                                    toStay.Add(view.Transforms[0]);
                                }
                            }
                        }
                    }
                }
                // Children are only collected in this loop, and the destruction runs afterwards in
                // a coroutine, so the child indices stay stable while iterating.
                for (int i = 0; i < transform.childCount; i++) {
                    if (!toStay.Contains(transform.GetChild(i)))
                        toBeDestroyed.Add(transform.GetChild(i).gameObject);
                }
                StartCoroutine(DestroyUtilities.Destroy(toBeDestroyed, 0f));
            })
            .AddTo(Disposer);

        // Auto add food to inventory
        this.CameraEntities.OnAdd().Subscribe(entity => {
            this.Camera = entity.GetComponent<Camera>();
            var camera = entity.GetComponent<CameraComponent>();
            // Pairwise pairs each new camera target with the previous one. Leaving any target
            // other than Overview publishes AddToInventoryWhenExitingToOverview one frame later.
            // For example, Slice to Overview fires, but Overview to Slice does not, and the first
            // value, which has no predecessor, never fires.
            camera.CameraTarget
            .Pairwise()
            .Where(pair => {
                var previous = pair.Previous;
                if (previous == null) return false;
                if (previous != null && !previous.Type.Equals(CameraTargetTag.Overview)) return true;
                return false;
            })
            .DelayFrame(1)
            .Subscribe(_ => {
                EventSystem.Publish(new AddToInventoryWhenExitingToOverview());
            })
            .AddTo(Disposer)
            .AddTo(camera.Disposer);
        }).AddTo(Disposer);

        // An undo is matched to its inventory entity by comparing component references. A recorded
        // ingredient add uses its entity directly if that entity is an inventory. Either way, only
        // the order and group sizes are refreshed.
        this.EventSystem.OnEvent<UndoInventoryEvent>()
            .Select(e => this.InventoryEntities.Entities.Where(en => en.HasComponent<InventoryComponent>() && en.GetComponent<InventoryComponent>() == e.inventoryComponent).FirstOrDefault())
            .Merge(this.EventSystem.OnEvent<RecordIngredientAdd>().Where(e => e.Entity.HasComponent<InventoryComponent>()).Select(e => e.Entity))
            .Subscribe(inventory => {
                if (inventory == null) return;

                this.SortInventory(inventory);
            })
            .AddTo(Disposer);

        // Each source becomes one AddToInventoryInfo. Auto-cut, mush, blender-exit and fridge
        // events overwrite the given inventory with their entities and prefab, and the blender
        // exit also tweens. ItemReturnedToInventory limits the move to that outside food's
        // container. Undo moves one entity as a tweened single item. Accept and CutToTheLimit
        // tween after a one-second delay.
        this.EventSystem.OnEvent<AddToInventoryWhenExitingToOverview>().Select(e => new AddToInventoryInfo(null, null, null, false, false, false, true))
            .Merge(this.EventSystem.OnEvent<AutoCutFoodEvent>().Select(e => new AddToInventoryInfo(e.Entities, null, e.Inventory, e.Prefab, false, true, false, true)))
            .Merge(this.EventSystem.OnEvent<AddMushToInventory>().Select(e => new AddToInventoryInfo(e.Entities, null, e.Inventory, e.MushPrefab, false, true, false, true)))
            .Merge(this.EventSystem.OnEvent<ExitBlenderEvent>().Select(e => new AddToInventoryInfo(e.Entities, null, e.Inventory, e.MushPrefab, true, true, false, true)))
            .Merge(this.EventSystem.OnEvent<AcceptButtonClicked>().Select(e => new AddToInventoryInfo(null, null, null, true, false, false, true)).Delay(TimeSpan.FromSeconds(1f)))
            .Merge(this.EventSystem.OnEvent<ItemReturnedToInventoryEvent>().Select(e => new AddToInventoryInfo(e.Pieces, e.OutsideFoodComponent, null, null, false, false, false, true)))
            .Merge(this.EventSystem.OnEvent<CutToTheLimit>().Delay(TimeSpan.FromSeconds(1f)).Where(e => e.OutsideFoodComponent != null && e.OutsideFoodComponent.Pieces.Count > 0).Select(e => new AddToInventoryInfo(e.OutsideFoodComponent, null, null, true, false, false, true)))
            .Merge(this.EventSystem.OnEvent<CookerUnitChangedEvent>().Select(e => new AddToInventoryInfo(null, null, null, false, false, false, true)))
            .Merge(this.EventSystem.OnEvent<OvenToolChangedEvent>().Select(e => new AddToInventoryInfo(null, null, null, false, false, false, true)))
            .Merge(this.EventSystem.OnEvent<BBQToolChanged>().Select(e => new AddToInventoryInfo(null, null, null, false, false, false, true)))
            .Merge(this.EventSystem.OnEvent<UndoIngredientEvent>().Select(e => new AddToInventoryInfo(new IEntity[] { e.Entity }, null, null, null, true, false, true, true)))
            .Merge(this.EventSystem.OnEvent<AddIngredientFromFridgeToInventory>().Select(e => new AddToInventoryInfo(e.Targets, null, e.Inventory, e.IngredientPrefab, false, true, false, true)))
            .Merge(this.EventSystem.OnEvent<FinishedEatingDishEvent>().Select(e => new AddToInventoryInfo()))
            .Subscribe(info => {

                // A null Inventory means every inventory entity is processed, as with tool and
                // cooker changes. FinishedEatingDishEvent uses the parameterless struct, so
                // ShouldDestroy is false and moved views are not parked.
                IEntity[] inventories = info.Inventory == null ? this.InventoryEntities.Entities.ToArray() : new IEntity[] { info.Inventory };

                for (int j = 0; j < inventories.Length; j++) {
                    var inventory = inventories[j];
                    if (inventory == null) continue;

                    // Sorting runs before any filtering, so every target inventory gets fresh
                    // group sizes even when nothing is moved into it.
                    this.SortInventory(inventory);

                    var inventoryComponent = inventory.GetComponent<InventoryComponent>();
                    var animator = inventory.GetComponent<Animator>();

                    // Without Overwrite, an inventory needs a current ItemContainer to take pieces
                    // from. With Overwrite, it may have none and receives info.Entities directly.
                    if (!info.Overwrite && inventoryComponent.ItemContainer.Value == null) continue;

                    // The only source that sets IsSingleItem (undo) leaves Overwrite false and
                    // supplies one entity, so the container here is non-null. The move goes ahead
                    // only if the container still holds that entity.
                    if (info.IsSingleItem) {
                        if (!inventoryComponent.ItemContainer.Value.Pieces.Contains(info.Entities.First())) continue;
                    }

                    // Skips the inventory when there is nothing to move, when the container has no
                    // prefab, or when the event names an outside food other than this inventory's
                    // container.
                    if (inventoryComponent.ItemContainer.Value != null || (info.Entities != null && info.Entities.Length > 0) || info.Prefab != null) {
                        if (inventoryComponent.ItemContainer.Value != null && inventoryComponent.ItemContainer.Value.Prefab == null) {
                            continue;
                        }
                        if (info.OutsideFood != null && info.OutsideFood != inventoryComponent.ItemContainer.Value) {
                            continue;
                        }
                    } else {
                        continue;
                    }

                    if (info.IsTween) {
                        // Overwrite and single-item moves tween the given entities; otherwise
                        // every piece in the container is tweened. The per-piece delay is 1/count,
                        // clamped between fixedDeltaTime and 0.2 s. With a fixedDeltaTime of 0.02,
                        // 3 pieces give 0.2 s and 20 pieces give 0.05 s, and piece i is added at
                        // (i+1) times the delay.
                        var pieces = info.IsSingleItem || info.Overwrite ? info.Entities : (inventoryComponent.ItemContainer.Value.Pieces.ToArray());
                        var delay = Mathf.Clamp(1f / pieces.Count(), UnityEngine.Time.fixedDeltaTime, 0.2f);
                        for (int i = 0; i < pieces.Length; i++) {
                            var entity = pieces[i];

                            // Each timer maps its single piece into the inventory and re-sorts it.
                            // TakeWhile drops the tick if the captured entity reference is null.
                            Observable.Timer(TimeSpan.FromSeconds((i + 1) * delay))
                            .TakeWhile(_ => entity != null)
                            .Subscribe(useless => {
                                //Toca animação ao adicionar ingrediente
                                animator.SetBool(AnimatorParameters.Add, true);
                                // Resetting the bool on the next frame leaves it true for one
                                // frame per added piece.
                                Observable.NextFrame()
                                .Subscribe(_ => animator.SetBool(AnimatorParameters.Add, false))
                                .AddTo(Disposer)
                                .AddTo(inventoryComponent.Disposer);

                                MapToInventory(inventory, new IEntity[] { entity }, info.Prefab, info.Overwrite, info.ShouldDestroy);
                                SortInventory(inventory);
                            })
                            .AddTo(Disposer)
                            .AddTo(inventoryComponent.Disposer);

                            if (entity.HasComponent<SliceComponent>())
                                entity.GetComponent<SliceComponent>().IsTweening = true;
                        }

                        // The pieces' movement toward the inventory transform is started with the
                        // same per-piece delay and bound to the inventory's disposer.
                        DOTweenExtensions.DOMove(pieces, inventoryComponent.transform, delay, null, inventoryComponent.Disposer);
                    } else {
                        // Without tweening, all given entities are mapped in one call, or the
                        // whole container when Entities is null.
                        MapToInventory(inventory, info.Entities, info.Prefab, info.Overwrite, info.ShouldDestroy);
                        SortInventory(inventory);
                    }
                }
            })
            .AddTo(Disposer);

        #endregion
    }

    #endregion

    #region Utils

    /// <summary>
    /// Does nothing unless the entity has both a drag component and an inventory component.
    /// </summary>
    private void SortInventory(IEntity inventoryEntity) {
        if (!inventoryEntity.HasComponent<DragOutsideComponent>() || !inventoryEntity.HasComponent<InventoryComponent>()) return;
        var inventory = inventoryEntity.GetComponent<InventoryComponent>();
        var drag = inventoryEntity.GetComponent<DragOutsideComponent>();
        drag.GroupsSize.Clear();
        var normalIndexes = new List<int>();
        var sliceIndexes = new List<int>();
        var grateIndexes = new List<int>();
        // Indices are bucketed by type, then joined as pieces, slices and grates. Both parallel
        // lists are rewritten in that order from snapshot copies, so no write affects a later
        // read. For types [Slice, Piece, Grate, Piece], the new order takes the items at indices
        // 1, 3, 0 and 2.
        for (int i = 0; i < inventory.ItemTypes.Count; i++) {
            if (inventory.ItemTypes[i] == SerializedItemType.Grate) {
                grateIndexes.Add(i);
            }
            else if (inventory.ItemTypes[i] == SerializedItemType.Slice) {
                sliceIndexes.Add(i);
            }
            else {
                normalIndexes.Add(i);
            }
        }

        var normalSize = normalIndexes.Count;
        var sliceSize = sliceIndexes.Count + grateIndexes.Count;

        sliceIndexes.AddRange(grateIndexes);
        normalIndexes.AddRange(sliceIndexes);

        var inventoryArr = inventory.SerializedItems.ToArray();
        var inventoryArrTypes = inventory.ItemTypes.ToArray();

        for (int j = 0; j < inventoryArr.Length; j++) {
            // Positions past the type list are left unchanged, and type indices past the item list
            // are skipped.
            if (j < normalIndexes.Count && normalIndexes[j] < inventoryArr.Length)  {
                inventory.SerializedItems[j] = inventoryArr[normalIndexes[j]];
                inventory.ItemTypes[j] = inventoryArrTypes[normalIndexes[j]];
            }
        }

        // Pieces split into two halves once their count reaches GroupThreshold (at least 2);
        // otherwise each piece is its own group. Slices and grates split together once they reach
        // 2. For example, 5 pieces with a threshold of 4 plus 1 slice give GroupsSize [2, 3, 1].
        if (normalSize >= Mathf.Max(drag.GroupThreshold, 2)) {
            var size = Mathf.FloorToInt(normalSize * 0.5f);
            drag.GroupsSize.Add(size);
            drag.GroupsSize.Add(normalSize - size);
        }
        else {
            for (int i = 0; i < normalSize; i++) {
                drag.GroupsSize.Add(1);
            }
        }

        if (sliceSize >= 2) {
            var size = Mathf.FloorToInt(sliceSize * 0.5f);
            drag.GroupsSize.Add(size);
            drag.GroupsSize.Add(sliceSize - size);
        }
        else {
            for (int i = 0; i < sliceSize; i++) {
                drag.GroupsSize.Add(1);
            }
        }
    }


    /// <summary>
    /// A container with no pieces is hidden and cleared, and nothing is added. Otherwise, pieces
    /// with a live view (filtered to entities when given) are collected, removed from the container
    /// and passed to AddToInventory. The container is hidden and cleared once all its remaining
    /// slots are null. With no container, Overwrite adds the entities directly.
    /// </summary>
    private void MapToInventory(IEntity inventory, IEntity[] entities, GameObject prefab, bool overwrite, bool shouldDestroy) {
        List<GameObject> toBeDestroyed = new List<GameObject>();
        var inventoryComponent = inventory.GetComponent<InventoryComponent>();
        if (inventoryComponent.ItemContainer.Value != null) {
            if (inventoryComponent.ItemContainer.Value.Pieces == null || inventoryComponent.ItemContainer.Value.Pieces.Count == 0) {
                inventoryComponent.ItemContainer.Value.gameObject.SetActive(false);
                inventoryComponent.ItemContainer.Value = null;
                return;
            }

            var es = new List<IEntity>();
            for (int i = 0; i < inventoryComponent.ItemContainer.Value.Pieces.Count; i++) {
                var x = inventoryComponent.ItemContainer.Value.Pieces[i];

                if (x == null || !x.HasComponent<ViewComponent>()) continue;

                var t = x.GetComponent<ViewComponent>().Transforms[0];
                if (t == null) continue;

                if (entities != null && !entities.Contains(x)) continue;
                es.Add(x);
                if (shouldDestroy) toBeDestroyed.Add(t.gameObject);

                if (entities != null && !entities.Contains(x))
                    break;
            }

            // The container's prefab is copied to the inventory's ItemPrefab before the container
            // may be cleared below.
            inventoryComponent.ItemPrefab.Value = inventoryComponent.ItemContainer.Value.Prefab;

            if (inventoryComponent.ItemContainer.Value != null) {
                // With no entity filter, the whole piece list is cleared.
                if (entities != null) inventoryComponent.ItemContainer.Value.Pieces.RemoveAllFrom(entities);
                else inventoryComponent.ItemContainer.Value.Pieces.Clear();

                if (inventoryComponent.ItemContainer.Value.Pieces.All(x => x == null)) {
                    inventoryComponent.ItemContainer.Value.gameObject.SetActive(false);
                    inventoryComponent.ItemContainer.Value = null;
                }
            }

            AddToInventory(inventory, es.ToArray(), prefab, overwrite);
        }
        else if (overwrite) {
            AddToInventory(inventory, entities, prefab, overwrite);
            if (entities != null && entities.Length > 0) {
                if (shouldDestroy) toBeDestroyed.AddRange(entities.Select(e => e.GetComponent<ViewComponent>().Transforms[0]).Where(t => t != null).Select(t => t.gameObject));
            }
        }

        // Moved views are not destroyed here. They are reparented under this system's object and
        // deactivated, and removed when the next recipe starts.
        if (toBeDestroyed.Count > 0) {
            foreach (var o in toBeDestroyed) {
                if (o != null) {
                    o.transform.SetParent(transform);
                    o.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// On overwrite, a destroy event is published for every stored item view, Intact and the icon
    /// colour are reset, and the serialized lists are cleared. Then each entity is stored and the
    /// prefab set. AddToInventoryEvent is published with the same array, which may be null.
    /// </summary>
    private void AddToInventory(IEntity inventory, IEntity[] entities, GameObject prefab, bool overwrite = false) {
        var inventoryComponent = inventory.GetComponent<InventoryComponent>();
        if (overwrite) {
            foreach (var toRemove in inventoryComponent.ItemEntities.Where(e => e.HasComponent<ViewComponent>())
            .Select(e => e.GetComponent<ViewComponent>()).Where(view => view.Transforms[0] != null).Select(view => view.Transforms[0].gameObject)) {
                base.EventSystem.Publish(new DestroyIngredientEvent(toRemove));
            }

            inventoryComponent.Intact.Value = true;
            inventoryComponent.IconColor = Color.white;
            inventoryComponent.SerializedItems.Clear();
            inventoryComponent.ItemData.Clear();
            inventoryComponent.ItemEntities.Clear();
        }

        if (entities != null) {
            // When every entity has a FoodTypeCollection, each coloured entity's cooking overlays
            // are blended halfway toward its blender colour. The icon takes the last such colour
            // with alpha 1. For example, an overlay of (1,1,1,1) with a blender colour of
            // (1,0,0,1) becomes (1,0.5,0.5,1).
            if (entities.All(e => e.HasComponent<FoodTypeCollection>())) {
                foreach (var entity in entities) {
                    if (entity.HasComponent<ColorComponent>()) {
                        var color = entity.GetComponent<ColorComponent>();
                        var blenderColor = color.BlenderColor.Value;
                        color.BoiledOverlayColor = Color.Lerp(color.BoiledOverlayColor, blenderColor, 0.5f);
                        color.SteamedOverlayColor = Color.Lerp(color.SteamedOverlayColor, blenderColor, 0.5f);
                        color.GrilledOverlayColor = Color.Lerp(color.GrilledOverlayColor, blenderColor, 0.5f);
                        color.FriedOverlayColor = Color.Lerp(color.FriedOverlayColor, blenderColor, 0.5f);
                        color.BurntOverlayColor = Color.Lerp(color.BurntOverlayColor, blenderColor, 0.5f);
                        inventoryComponent.IconColor = new Color(blenderColor.r, blenderColor.g, blenderColor.b, 1);
                    }
                }
            }

            foreach (var entity in entities)
                AddToInventory(inventory, entity);
        }

        if (prefab != null) {
            inventoryComponent.ItemPrefab.Value = prefab;
        }

        // Stale item entities are reconciled against the rebuilt serialized list only after an
        // overwrite.
        if (overwrite) RecoverItems(inventoryComponent);

        EventSystem.Publish(new AddToInventoryEvent(entities));
    }

    /// <summary>
    /// Skips entities without a view or first transform. An entity not cut by the slicer or grater
    /// with a volume under 5 is destroyed instead of stored.
    /// </summary>
    private void AddToInventory(IEntity inventory, IEntity entity) {
        var slice = entity.GetComponent<SliceComponent>();
        var sliceable = entity.GetComponent<FixedSliceableComponent>();
        var shape = entity.GetComponent<ShapeComponent>();
        var mesh = entity.GetComponent<MeshFilter>();

        var inventoryComponent = inventory.GetComponent<InventoryComponent>();

        var view = entity.GetComponent<ViewComponent>();
        if (view == null) return;

        if (view.Transforms[0] == null) return;

        var transform = view.Transforms[0].gameObject;
        if (sliceable.CutKnife != KnifeType.Slicer && sliceable.CutKnife != KnifeType.Grater && slice.Volume.Value < 5f) {
            base.EventSystem.Publish(new DestroyIngredientEvent(transform));
            return;
        }

        // The shape mesh and, when still unset, the local scale are set on the entity just before
        // it is serialized.
        shape.ShapeMesh = new SimpleMesh(mesh.mesh);
        var dataComponent = entity.GetComponent<TransformDataComponent>();
        if (dataComponent != null && dataComponent.LocalScale == Vector3.zero) dataComponent.LocalScale = transform.transform.localScale;

        var serializedEntity = entity.Serialize(null, ignorableTypes);
        inventoryComponent.SerializedItems.Add(serializedEntity);
        int index = inventoryComponent.SerializedItems.Count;

        int itemIndex;
        // ItemData and ItemEntities are parallel lists keyed by entity. A re-added entity has its
        // data replaced in place, and a new one is appended to both.
        if (inventoryComponent.ItemEntities.Contains(entity)) {
            itemIndex = inventoryComponent.ItemEntities.IndexOf(entity);
            inventoryComponent.ItemData[itemIndex] = serializedEntity;
        }
        else {
            inventoryComponent.ItemData.Add(serializedEntity);
            inventoryComponent.ItemEntities.Add(entity);
        }

        // Slicer cuts are tagged Slice, slices from any other knife are tagged Grate, and unsliced
        // entities are tagged Piece. SortInventory groups items by this tag.
        SerializedItemType type = SerializedItemType.Piece;
        if (sliceable.IsSlice) {
            if (sliceable.CutKnife == KnifeType.Slicer) {
                type = SerializedItemType.Slice;
            }
            else {
                type = SerializedItemType.Grate;
            }
        }

        // index is the new SerializedItems count, so the type belongs at index - 1. If ItemTypes
        // already reaches that far, the slot is overwritten and later types are dropped. ItemTypes
        // is not cleared on overwrite, so with 3 stale types the first add writes slot 0 and trims
        // the list to 1.
        if (inventoryComponent.ItemTypes.Count < index) {
            inventoryComponent.ItemTypes.Insert(index - 1, type);
        }
        else {
            inventoryComponent.ItemTypes[index - 1] = type;
            inventoryComponent.ItemTypes.RemoveRange(index, inventoryComponent.ItemTypes.Count - index);
        }
    }

    /// <summary>
    /// Walks ItemData alongside ItemEntities. An entry is collected for removal if its entity or
    /// view is gone, or if its data is no longer in SerializedItems. Live stored objects are
    /// deactivated and reparented under this system. Removal happens in a second pass so the list
    /// is not changed while it is being enumerated, and each removed entry that has a view gets a
    /// destroy event.
    /// </summary>
    private void RecoverItems(InventoryComponent inventoryComponent) {
        var toRemove = new List<string>();
        foreach (var item in inventoryComponent.ItemData) {
            var index = inventoryComponent.ItemData.IndexOf(item);
            var itemEntity = inventoryComponent.ItemEntities[index];

            if (itemEntity == null || !itemEntity.HasComponent<ViewComponent>()) {
                toRemove.Add(item);
                continue;
            }

            var gameObject = itemEntity.GetComponent<ViewComponent>().Transforms[0].gameObject;
            if (gameObject == null) {
                toRemove.Add(item);
                continue;
            }

            if (inventoryComponent.SerializedItems.Contains(item)) {
                gameObject.SetActive(false);
                gameObject.transform.SetParent(transform);
            }
            else {
                toRemove.Add(item);
            }
        }

        foreach (var item in toRemove) {
            var index = inventoryComponent.ItemData.IndexOf(item);
            inventoryComponent.ItemData.RemoveAt(index);
            var itemEntity = inventoryComponent.ItemEntities[index];
            inventoryComponent.ItemEntities.RemoveAt(index);
            if (itemEntity != null && itemEntity.HasComponent<ViewComponent>()) {
                base.EventSystem.Publish(new DestroyIngredientEvent(itemEntity.GetComponent<ViewComponent>().Transforms[0].gameObject));
            }
        }
    }

    #endregion
}
