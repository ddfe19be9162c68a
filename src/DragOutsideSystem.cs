/*
 * Turns drags out of an inventory slot into loose food objects in the scene, and cleans those
 * objects up again. On pointer down it picks or creates an outside-food container and builds a
 * temporary parent transform holding the dragged pieces, then hands that parent to the drag
 * component as its target. When the target returns to null one frame later, it either publishes
 * release events and detaches the pieces, or publishes a return event, then parks leftover
 * children under this system and destroys the parent. Handlers that read the camera are wired only
 * after the first camera entity arrives. Outside food is also hidden when a recipe starts and
 * destroyed in the idle cleaning view.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Object = UnityEngine.Object;

public class DragOutsideSystem : SystemBehaviour
{
    /// <summary>
    /// Prefab spawned to make outside-food containers; pointer-down code reads an
    /// OutsideFoodComponent from each instance, so the prefab must carry one.
    /// </summary>
    [SerializeField] private GameObject ingredientPrefab;

    /// <summary>
    /// Set from the first camera entity added. It is null until then, and the handlers that read it
    /// are subscribed only after it is assigned.
    /// </summary>
    private CameraComponent Camera;

    /// <summary>
    /// Entities with an OutsideFoodComponent. The group is both the pool of containers (inactive
    /// ones are reused on pointer down) and the set that is hidden on recipe start or destroyed in
    /// the cleaning view.
    /// </summary>
    private IGroup OutsideFoodEntities;
    private IGroup CameraGroup;

    [Inject] private StreamSystem StreamSystem { get; set; }
    [Inject] public InventoryEntities InventoryEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // Both groups are created here so that OnEnable and the stream handlers can query them.
        OutsideFoodEntities = CreateGroup(typeof(OutsideFoodComponent));
        CameraGroup = CreateGroup(typeof(CameraComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // FirstOrDefault completes after the first camera entity, so later camera additions
        // neither replace Camera nor wire the handlers a second time within this subscription.
        CameraGroup
            .OnAdd()
            .FirstOrDefault()
            .Subscribe(entity =>
            {
                Camera = entity.GetComponent<CameraComponent>();
                OnDependenciesLoaded();
            })
            .AddTo(Disposer);
    }

    /// <summary>
    /// Wires every stream handler. It reads Camera inside several filters, so it is called only
    /// once Camera has been assigned.
    /// </summary>
    public void OnDependenciesLoaded()
    {
        // Every camera update is forwarded; DestroyOutsideFood itself ignores updates that are not
        // in the idle cleaning state.
        StreamSystem.CameraStream
            .Subscribe(cc => DestroyOutsideFood(cc))
            .AddTo(Disposer);

        // On recipe start, hides all outside food, tops the pool up to three containers, and
        // destroys the pieces parked under this system.
        StreamSystem.RecipeStartedAndFaded
            .Where(e => e != null)
            .Subscribe(_ =>
            {
                // Only entities whose view root still exists are counted. For example, three
                // entities with one destroyed root count as 2, so the loop below spawns one extra
                // inactive container.
                var currentIngredients = 0;
                foreach (var view in OutsideFoodEntities.Entities.Select(e => e.GetComponent<ViewComponent>()))
                {
                    if (view != null && view.Transforms[0] != null)
                    {
                        view.Transforms[0].gameObject.SetActive(false);
                        currentIngredients++;
                    }
                }

                for (var i = currentIngredients; i < 3; i++)
                {
                    PrefabFactory.Instantiate(ingredientPrefab).SetActive(false);
                }

                // These children are pieces parked here by the drag-end cleanup, which deactivates
                // them and moves them under this transform.
                foreach (var child in transform)
                {
                    Destroy((child as Transform)?.gameObject);
                }
            })
            .AddTo(Disposer);

        // Per inventory entity, outsideFood (the temporary parent and its pieces) and
        // outsideFoodComponent (the container chosen at the last pointer down) are captured by
        // every handler below, so they carry state from drag start to drag end.
        InventoryEntities
            .OnAdd()
            .Subscribe(entity =>
            {
                var dragOutsideComponent = entity.GetComponent<DragOutsideComponent>();
                var inventoryComponent = entity.GetComponent<InventoryComponent>();
                var dragComponent = entity.GetComponent<DragComponent>();
                var animator = entity.GetComponent<Animator>();

                var outsideFood = new OutsideFood();
                OutsideFoodComponent outsideFoodComponent = null;

                // When the slot's prefab changes to a non-null value, its first renderer's shared
                // material is copied into ItemMaterial. Pieces are then given this per-slot copy
                // rather than the prefab's own material; a prefab with no renderer or material
                // leaves ItemMaterial unchanged.
                inventoryComponent.ItemPrefab
                    .DistinctUntilChanged()
                    .Where(item => item != null)
                    .Subscribe(item =>
                    {
                        var itemRenderer = item.GetComponentInChildren<Renderer>();

                        if (itemRenderer == null)
                            return;

                        var material = itemRenderer.sharedMaterial;

                        if (material == null)
                            return;

                        material = new Material(material);
                        inventoryComponent.ItemMaterial = material;
                    })
                    .AddTo(Disposer)
                    .AddTo(dragComponent.Disposer);

                // Drag end. DistinctUntilChanged drops repeated null targets, DelayFrame(1) lets
                // the frame that cleared the target finish first, and the filter reacts only to
                // the target becoming null.
                dragComponent.Target.DistinctUntilChanged().DelayFrame(1).Where(x => x == null).Subscribe(_ =>
                {
                    if (dragComponent.Release)
                    {
                        // Drains the piece list from the front. Each live piece with a view is
                        // detached from the temporary parent while keeping its world pose, then
                        // recorded; null pieces or pieces without a view are only removed.
                        while (outsideFood.Pieces.Count > 0)
                        {
                            if (outsideFood.Pieces[0] != null && outsideFood.Pieces[0].HasComponent<ViewComponent>())
                            {
                                var view = outsideFood.Pieces[0].GetComponent<ViewComponent>();
                                var t = view.Transforms[0];

                                if (t != null && t.IsChildOf(outsideFood.Parent))
                                {
                                    t.SetParent(null, true);
                                }

                                EventSystem.Publish(new RecordIngredientAdd(outsideFoodComponent, outsideFood.Pieces[0], t.gameObject));
                            }

                            outsideFood.Pieces.RemoveAt(0);
                        }

                        // The container and drag-end events follow only after every piece has been
                        // recorded individually.
                        EventSystem.Publish(new OutsideFoodComponentAdd(outsideFoodComponent));
                        EventSystem.Publish(new DragOutsideEnd(entity));
                    }
                    else if (outsideFoodComponent != null)
                    {
                        // Not released: the pieces are reported as returned and stay in the list.
                        // This only happens once a container was chosen at pointer down.
                        EventSystem.Publish(new ItemReturnedToInventoryEvent(outsideFoodComponent, outsideFood.Pieces.ToArray()));
                    }

                    // Children still under the parent, such as pieces from a returned drag, are
                    // deactivated and parked under this system. GetChild(0) is read on every pass
                    // because reparenting shrinks childCount. After Destroy, Unity's overloaded
                    // null check makes Parent compare equal to null, which lets the pointer-down
                    // filter accept a new drag.
                    if (outsideFood.Parent != null)
                    {
                        while (outsideFood.Parent.childCount > 0)
                        {
                            var outsideFoodObject = outsideFood.Parent.GetChild(0);
                            outsideFoodObject.gameObject.SetActive(false);
                            outsideFoodObject.SetParent(transform);
                        }

                        Destroy(outsideFood.Parent.gameObject);
                    }
                }).AddTo(Disposer).AddTo(dragComponent.Disposer);

                // Holds the subscriptions made while the slot is enabled. Clearing it disposes
                // them, so nested subscriptions do not pile up across enable cycles.
                var disableDisposer = new CompositeDisposable();

                inventoryComponent.OnEnableAsObservable()
                    .Subscribe(useless =>
                    {
                        // Only in the slice view, when the slot stops being intact, it watches for
                        // the container to become null while an item prefab is still set.
                        inventoryComponent.Intact
                            .DistinctUntilChanged()
                            .Where(b => !b && Camera.CameraTarget.Value.Type == CameraTargetTag.Slice)
                            .Subscribe(unused =>
                            {
                                inventoryComponent.ItemContainer.DistinctUntilChanged()
                                    .Where(i => i == null && inventoryComponent.ItemPrefab.Value != null)
                                    .Subscribe(_ =>
                                        {
                                            // Switches the animator on, then clears
                                            // disableDisposer, which disposes this subscription
                                            // and its parent, so it fires at most once per enable.
                                            animator.SetBool(AnimatorParameters.IsOn, true);
                                            disableDisposer.Clear();
                                        })
                                    .AddTo(Disposer)
                                    .AddTo(inventoryComponent.Disposer)
                                    .AddTo(disableDisposer);
                            })
                            .AddTo(Disposer)
                            .AddTo(inventoryComponent.Disposer)
                            .AddTo(disableDisposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(inventoryComponent.Disposer);

                inventoryComponent.OnDisableAsObservable()
                    .Subscribe(_ =>
                    {
                        // Disabling the slot drops any pending intact and container watchers.
                        disableDisposer.Clear();
                    })
                    .AddTo(Disposer)
                    .AddTo(inventoryComponent.Disposer);
                
                // Pointer handling is subscribed once, on the first time IsReady becomes true.
                dragComponent.IsReady
                    .DistinctUntilChanged()
                    .Where(b => b)
                    .FirstOrDefault()
                    .Subscribe(unused =>
                    {
                        // A drag starts only when the slot holds an item and no temporary parent
                        // from an earlier drag is still alive.
                        dragComponent.OnPointerDown
                            .Where(_ => inventoryComponent.ItemPrefab.Value != null && outsideFood.Parent == null)
                            .Subscribe(e =>
                            {
                                // In the slice view, a slot that is no longer intact cannot start
                                // a drag.
                                if (Camera.CameraTarget.Value.Type == CameraTargetTag.Slice && !inventoryComponent.Intact.Value)
                                    return;

                                // Prefers an active container that has the same prefab and carries
                                // the name pattern given to new containers below. The match is
                                // null if there is none.
                                outsideFoodComponent =
                                    OutsideFoodEntities
                                        .Entities
                                        .Select(x => x.GetComponent<OutsideFoodComponent>())
                                        .Where(x => x.gameObject.activeSelf &&
                                                    x.Prefab == inventoryComponent.ItemPrefab.Value &&
                                                    x.name.Equals("{0}Ingredient".FormatWith(inventoryComponent.name)))
                                        .FirstOrDefault();
                                // Temporary parent for this drag, named after the item prefab; it
                                // is destroyed by the drag-end handler.
                                outsideFood.Parent = new GameObject(inventoryComponent.ItemPrefab.Value.name).transform;

                                // The camera's forward is flattened onto the horizontal plane. For
                                // example, forward (0, -0.707, 0.707) becomes (0, 0, 1). The mesh
                                // orientation below uses this as its target.
                                var normal = Vector3.Normalize(Vector3.ProjectOnPlane(Camera.transform.forward, Vector3.up));

                                // Fallback: reuse the first inactive container (its pieces cleared
                                // and the container reactivated), else spawn one. It is then named
                                // and given the prefab so the match above finds it next time.
                                if (outsideFoodComponent == null)
                                {
                                    outsideFoodComponent = 
                                        OutsideFoodEntities
                                            .Entities
                                            .Select(x => x.GetComponent<OutsideFoodComponent>())
                                            .Where(x => !x.gameObject.activeSelf)
                                            .FirstOrDefault();

                                    if (outsideFoodComponent == null)
                                    {
                                        outsideFoodComponent = PrefabFactory.Instantiate(ingredientPrefab).
                                            GetComponent<OutsideFoodComponent>();
                                    }
                                    else
                                    {
                                        outsideFoodComponent.Pieces.Clear();
                                        outsideFoodComponent.gameObject.SetActive(true);
                                    }

                                    outsideFoodComponent.gameObject.name = "{0}Ingredient".FormatWith(inventoryComponent.name);
                                    outsideFoodComponent.Prefab = inventoryComponent.ItemPrefab.Value;
                                }

                                // Collects the pieces taken from serialized items on this drag.
                                // Its count decides how many items are removed from the slot
                                // later.
                                var clone = new ReactiveCollection<GameObject>();

                                if (inventoryComponent.SerializedItems.Count > 0)
                                {
                                    // The group size is taken from the front of the queue and
                                    // consumed, and is 0 when the queue is empty. It is then
                                    // clamped to at least 1. For example, with GroupsSize [2, 3]
                                    // the first drag takes 2 and leaves [3].
                                    var groupSize = dragOutsideComponent.GroupsSize.FirstOrDefault();

                                    if (dragOutsideComponent.GroupsSize.Count > 0)
                                    {
                                        dragOutsideComponent.GroupsSize.RemoveAt(0);
                                    }

                                    groupSize = Mathf.Max(1, groupSize);

                                    // In the blender view, every serialized item is taken in one
                                    // drag and the queue of group sizes is emptied.
                                    if (Camera.CameraTarget.Value.Type == CameraTargetTag.Blender &&
                                        inventoryComponent.SerializedItems.Count > 0)
                                    {
                                        groupSize = inventoryComponent.SerializedItems.Count;
                                        dragOutsideComponent.GroupsSize.Clear();
                                    }

                                    // Takes items from the front until groupSize are placed. With
                                    // groupSize 2 it runs for i = 0 and 1, then breaks.
                                    for (var i = 0; i < inventoryComponent.SerializedItems.Count; i++)
                                    {
                                        GameObject outsideFoodObject = null;
                                        var outsideFoodData = inventoryComponent.SerializedItems[i];
                                        // When an item's data already has a live entity, its view
                                        // object is reused. This requires ItemData and
                                        // ItemEntities to be parallel lists, because the index
                                        // from one is used in the other.
                                        if (inventoryComponent.ItemData.Contains(inventoryComponent.SerializedItems[i]))
                                        {
                                            var index = inventoryComponent.ItemData.IndexOf(outsideFoodData);
                                            var obj = inventoryComponent.ItemEntities[index].GetComponent<ViewComponent>();
                                            if (obj != null && obj.Transforms[0] != null)
                                            {
                                                outsideFoodObject = obj.Transforms[0].gameObject;
                                            }
                                        }

                                        if (outsideFoodObject != null)
                                        {
                                            // Stops slice tweening and frees the rigidbody so the
                                            // reused piece moves under physics again during the
                                            // drag.
                                            var slice = outsideFoodObject.GetComponent<SliceComponent>();
                                            if (slice != null)
                                            {
                                                slice.IsTweening = false;
                                            }

                                            var rb = outsideFoodObject.GetComponent<Rigidbody>();
                                            if (rb != null)
                                            {
                                                rb.drag = 0f;
                                                rb.isKinematic = false;
                                                rb.constraints = RigidbodyConstraints.None;
                                            }

                                            outsideFoodObject.SetActive(true);
                                            outsideFoodObject.layer = LayerUtilities.FoodLayer;
                                            outsideFoodObject.transform.SetParent(outsideFood.Parent);

                                            var transformData = outsideFoodObject.GetComponent<TransformDataComponent>();
                                            // A zero LocalScale is treated as unset, and the
                                            // object keeps its current scale.
                                            if (transformData != null && transformData.LocalScale != Vector3.zero)
                                            {
                                                outsideFoodObject.transform.localScale = transformData.LocalScale;
                                            }

                                            var objRenderer = outsideFoodObject.GetComponentInChildren<Renderer>();
                                            if (objRenderer != null && inventoryComponent.ItemMaterial != null)
                                            {
                                                objRenderer.sharedMaterial = inventoryComponent.ItemMaterial;
                                            }

                                            // Reused pieces publish a non-instantiate start, so
                                            // listeners can tell them apart from freshly spawned
                                            // ones.
                                            EventSystem.Publish(new DragOutsideStartNonInstantiate(outsideFoodObject.GetComponent<EntityBehaviour>().Entity));
                                        }
                                        else
                                        {
                                            // There is no live entity for this item, so one is
                                            // spawned under the parent and its state is restored
                                            // from the serialized data.
                                            outsideFoodObject = PrefabFactory.Instantiate(inventoryComponent.ItemPrefab.Value, outsideFood.Parent);
                                            var pieceEntity = outsideFoodObject.GetComponent<EntityBehaviour>().Entity;
                                            pieceEntity.Deserialize(outsideFoodData);
                                            
                                            if (pieceEntity.HasComponent<TransformDataComponent>())
                                            {
                                                var transformData = pieceEntity.GetComponent<TransformDataComponent>();

                                                if (transformData.LocalScale != Vector3.zero)
                                                {
                                                    outsideFoodObject.transform.localScale = transformData.LocalScale;
                                                }
                                            }

                                            var objRenderer = outsideFoodObject.GetComponentInChildren<Renderer>();
                                            if (objRenderer != null && inventoryComponent.ItemMaterial != null)
                                            {
                                                objRenderer.sharedMaterial = inventoryComponent.ItemMaterial;
                                            }

                                            EventSystem.Publish(new DragOutsideStart(pieceEntity));
                                        }

                                        // Every piece sits at the parent's origin with identity
                                        // world rotation before the parent is moved.
                                        outsideFoodObject.transform.localPosition = Vector3.zero;
                                        outsideFoodObject.transform.rotation = Quaternion.identity;

                                        clone.Add(outsideFoodObject);

                                        if (i >= groupSize - 1)
                                        {
                                            break;
                                        }
                                    }

                                    // The taken entities are added to the container's own piece
                                    // list, next to any pieces it already holds.
                                    clone.Select(x => x.GetComponent<EntityBehaviour>().Entity).ForEachRun(i =>
                                    {
                                        outsideFoodComponent.Pieces.Add(i);
                                    });
                                }
                                else
                                {
                                    // With no serialized items, one fresh instance of the prefab
                                    // is spawned and becomes the only new piece.
                                    var obj = PrefabFactory.Instantiate(inventoryComponent.ItemPrefab.Value, outsideFood.Parent);

                                    var objRenderer = obj.GetComponentInChildren<Renderer>();
                                    if (objRenderer != null && inventoryComponent.ItemMaterial != null)
                                    {
                                        objRenderer.sharedMaterial = inventoryComponent.ItemMaterial;
                                    }

                                    obj.transform.localPosition = Vector3.zero;
                                    obj.transform.rotation = Quaternion.identity;

                                    var transformData = obj.GetComponent<TransformDataComponent>();
                                    if (transformData != null && transformData.LocalScale != Vector3.zero)
                                    {
                                        obj.transform.localScale = transformData.LocalScale;
                                    }

                                    var pieceEntity = obj.GetComponent<EntityBehaviour>().Entity;
                                    outsideFoodComponent.Pieces.Add(pieceEntity);
                                    EventSystem.Publish(new DragOutsideStart(pieceEntity));
                                }

                                // The parent is moved to the pointer's drag position. The drag's
                                // piece list is then rebuilt from all of the parent's children,
                                // each of which must carry an EntityBehaviour.
                                outsideFood.Parent.position = dragComponent.Position;
                                outsideFood.Pieces.Clear();

                                for (var i = 0; i < outsideFood.Parent.childCount; i++)
                                {
                                    outsideFood.Pieces.Add(
                                        outsideFood.Parent.GetChild(i).GetComponent<EntityBehaviour>().Entity);
                                }

                                // Handing the parent to the drag component starts the drag;
                                // clearing this target later triggers the drag-end handler.
                                dragComponent.Target.Value = outsideFood.Parent.gameObject;

                                if (inventoryComponent.SerializedItems.Count > 0)
                                {
                                    // Removes exactly as many items from the front as were placed.
                                    // When none are left, the prefab is cleared, which also blocks
                                    // further pointer downs through the filter.
                                    inventoryComponent.SerializedItems.RemoveRange(0, clone.Count());
                                }

                                if (inventoryComponent.SerializedItems.Count == 0)
                                {
                                    inventoryComponent.ItemPrefab.Value = null;
                                }

                                // Recording the container here feeds the container watcher above,
                                // which reacts only when the value returns to null.
                                inventoryComponent.ItemContainer.Value = outsideFoodComponent;

                                // Orients the first mesh found under the parent. The axis chosen
                                // to face the flattened camera direction depends on which bound is
                                // strictly smallest. For example, bounds (0.1, 1, 1) select up,
                                // and then right for the roll; ties such as (1, 1, 1) fall to
                                // forward, then up.
                                var mesh = outsideFood.Parent.GetComponentInChildren<MeshFilter>();

                                if (mesh != null)
                                {
                                    var x = mesh.sharedMesh.bounds.size.x;
                                    var y = mesh.sharedMesh.bounds.size.y;
                                    var z = mesh.sharedMesh.bounds.size.z;

                                    var rotationAxis = Vector3.zero;
                                    var axis = Vector3.zero;

                                    if (x < y && x < z)
                                    {
                                        rotationAxis = mesh.transform.up;
                                    }
                                    else if (z < x && z < y)
                                    {
                                        rotationAxis = mesh.transform.up;
                                    }
                                    else
                                    {
                                        rotationAxis = mesh.transform.forward;
                                    }

                                    // Sets the world rotation to the rotation that carries the
                                    // chosen local axis onto normal. The axis picked next is read
                                    // after this change.
                                    mesh.transform.rotation = Quaternion.FromToRotation(
                                        rotationAxis, normal);

                                    if (x < y && x < z)
                                    {
                                        axis = mesh.transform.right;
                                    }
                                    else if (z < x && z < y)
                                    {
                                        axis = mesh.transform.forward;
                                    }
                                    else
                                    {
                                        axis = mesh.transform.up;
                                    }

                                    // Rolls the mesh about normal by the unsigned angle between
                                    // the second axis and world up.
                                    var angle = Vector3.Angle(axis, Vector3.up);
                                    mesh.transform.RotateAround(mesh.transform.position, normal, angle);
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(inventoryComponent.Disposer);
                    })
                    .AddTo(Disposer);
            })
            .AddTo(Disposer);
    }

    /// <summary>
    /// Acts only when the camera targets the cleaning view and is idle. It then hands every
    /// outside-food root object, active or not, to a destroy coroutine.
    /// </summary>
    private void DestroyOutsideFood(CameraComponent cc)
    {
        if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle)
        {
            return;
        }

        StartCoroutine(
            DestroyUtilities.Destroy(
                OutsideFoodEntities.Entities.Select(x =>
                    x.GetComponent<ViewComponent>().Transforms[0].gameObject).ToList()));
    }
}
