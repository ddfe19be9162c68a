/*
 * Lets the player drag ingredient items out of a fridge and drop them onto inventory slots, or
 * click an item to send it to the first empty slot. The fridge container's open state is mirrored
 * into IsOpen, which switches every fridge item's DragComponent on or off. While an item is
 * dragged, a hidden copy of its substitute prefab is taken from a per-prefab pool and shown as the
 * drag target. Copies are created when a recipe starts and destroyed when the camera sits idle on
 * a cleaning target. Pointer enter and exit on inventory slots fill the shared
 * SelectedInventoryEntities map. When a drop or click happens, a per-item command reads that map,
 * spawns the real ingredient and publishes AddIngredientFromFridgeToInventory.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class DragFridgeSystem : SystemBehaviour
{
    /// <summary>
    /// Number of hidden copies made for a substitute prefab the first time it is seen after a
    /// recipe starts; with 1, each prefab starts with a single copy, and the list grows only when
    /// copies are handed back.
    /// </summary>
    private const int WarmUpCount = 1;
    /// <summary>
    /// Keyed by substitute prefab; each value lists inactive copies parented under this system.
    /// Destroyed copies compare equal to null under Unity's operator and are skipped or purged when
    /// a drag starts.
    /// </summary>
    private readonly Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Holds only the current recipe's warm-up subscription, so clearing it stops pooling for that
    /// recipe.
    /// </summary>
    private readonly CompositeDisposable ItemDisposer = new CompositeDisposable();
    private IGroup FridgeEntities;
    private IGroup FridgeInventoryEntities;
    /// <summary>
    /// Used as the out argument of TryGetValue, so after a lookup it is the same list object stored
    /// in Pool, and removing from it changes the pool.
    /// </summary>
    private List<GameObject> SelectedItems = new List<GameObject>();
    /// <summary>
    /// Scratch buffer for null entries met while scanning a pool list; they are removed after the
    /// foreach because changing a List while enumerating it throws.
    /// </summary>
    private readonly List<GameObject> RemoveItems = new List<GameObject>();
    /// <summary>
    /// True from the start of any fridge item's drag until its release; drives the extra touch
    /// areas on inventory slots.
    /// </summary>
    private readonly BoolReactiveProperty IsDragging = new BoolReactiveProperty(false);
    private readonly BoolReactiveProperty IsOpen = new BoolReactiveProperty(false);

    /// <summary>
    /// Maps the GameObject where a press began (a fridge item's drag object) to the inventory slot
    /// entity chosen as its destination. Hover and click write entries, and addToInventoryCommand
    /// consumes and removes them.
    /// </summary>
    private readonly Dictionary<GameObject, IEntity> SelectedInventoryEntities = new Dictionary<GameObject, IEntity>();

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    [Inject]
    public InventoryEntities InventoryEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        FridgeEntities = CreateGroup(typeof(InventoriesContainerComponent), typeof(Animator));

        // Draggable fridge items need an inventory item, a drag component and an Animator;
        // containers need only the container component and an Animator.
        FridgeInventoryEntities = CreateGroup(typeof(InventoryItemComponent), typeof(DragComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        FridgeEntities
            .OnAdd()
            .Subscribe(entity =>
            {
                var container = entity.GetComponent<InventoriesContainerComponent>();
                // The subscription is tied to both the system's and the container's disposer, so
                // it ends when either one is disposed.
                container.IsOpen.DistinctUntilChanged().Subscribe(b => IsOpen.Value = b).AddTo(Disposer).AddTo(container.Disposer);
            }).AddTo(Disposer);

        StreamSystem.CameraStream
            .Subscribe(cc =>
            {
                // Pool teardown happens only when the camera target is of Cleaning type and the
                // camera state is Idle.
                if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle) return;

                ItemDisposer.Clear();

                var list = Pool.Values.ToList();
                // The destroy coroutine gets a snapshot of the pool lists because the dictionary
                // is cleared right after.
                StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList()));

                Pool.Clear();

            }).AddTo(Disposer);

        StreamSystem.RecipeStartedAndFaded.Where(e => e != null)
            .Subscribe(e =>
            {
                var recipeTag = e.GetComponent<RecipeTagComponent>();

                // Disposes the previous recipe's warm-up subscription before a new one is made for
                // this recipe.
                ItemDisposer.Clear();

                // Untagged items are warmed for every recipe; tagged items only when their
                // RecipeName matches the started recipe's.
                FridgeInventoryEntities.OnAdd().Where(entity => !entity.HasComponent<RecipeTagComponent>() || (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName)).Select(entity => entity.GetComponent<InventoryItemComponent>())
                    .Where(ii => ii.Substitute != null)
                    .Subscribe(ii =>
                    {
                        // A prefab seen for the first time gets WarmUpCount hidden copies, so with
                        // 1 the list holds one copy. A prefab already pooled instead has all its
                        // live copies hidden, so none stays visible from an earlier use.
                        if (!Pool.ContainsKey(ii.Substitute))
                        {
                            var list = !Pool.ContainsKey(ii.Substitute) ? new List<GameObject>() : Pool[ii.Substitute];
                            for (var i = 0; i < WarmUpCount; i++)
                            {
                                var target = PrefabFactory.Instantiate(ii.Substitute, transform);
                                // Created inactive so the copy stays hidden until a drag takes it.
                                target.SetActive(false);
                                list.Add(target);
                            }
                            Pool.Add(ii.Substitute, list);
                        }
                        else
                        {
                            foreach (var target in Pool[ii.Substitute])
                            {
                                if(target != null)
                                    target.SetActive(false);
                            }
                        }

                    }).AddTo(Disposer).AddTo(ItemDisposer);
            }).AddTo(Disposer);

        // Each fridge item gets its own closure state: target is the copy it currently shows,
        // dragStarts counts its drags, and addToInventoryCommand is its drop or click action.
        FridgeInventoryEntities
            .OnAdd()
            .Subscribe(entity =>
            {
                var fridgeInventory = entity.GetComponent<InventoryItemComponent>();
                var dragComponent = entity.GetComponent<DragComponent>();
                var addToInventoryCommand = new ReactiveCommand();

                GameObject target = null;
                // Each release captures this counter, so a delayed release timer does nothing if a
                // new drag of the same item began in the meantime.
                var dragStarts = 0;

                dragComponent.DestroyTargetAfterReleaseFalse = false;

                IsOpen
                    .DistinctUntilChanged()
                    .Subscribe(b =>
                    {
                        // Items can be dragged or clicked only while the fridge is open.
                        dragComponent.Activate.Value = b;
                    }).AddTo(Disposer).AddTo(dragComponent.Disposer);

                dragComponent.Dragging
                    .Where(_ => dragComponent.Activate.Value)
                    .DistinctUntilChanged()
                    .Where(b => b && fridgeInventory.Substitute != null)
                    .Subscribe(unused =>
                    {
                        IsDragging.Value = true;
                        dragStarts++;

                        // A copy still out from the previous release goes back to the pool first.
                        if (target != null)
                        {
                            target.SetActive(false);
                            List<GameObject> returned;
                            if (Pool.TryGetValue(fridgeInventory.Substitute, out returned))
                            {
                                returned.Add(target);
                            }
                            target = null;
                        }

                        // Takes the first live copy and drops dead entries found before it. For
                        // [destroyed, A, B], target becomes A, the dead entry is purged, and A is
                        // removed below, leaving [B].
                        if (Pool.TryGetValue(fridgeInventory.Substitute, out SelectedItems))
                        {
                            foreach (var o in SelectedItems)
                            {
                                if (o != null)
                                {
                                    target = o;
                                    break;
                                }
                                RemoveItems.Add(o);
                            }

                            foreach (var removeItem in RemoveItems)
                            {
                                SelectedItems.Remove(removeItem);
                            }

                            RemoveItems.Clear();

                            if(target != null)
                            {
                                // With a touch object, the copy takes the transform values of its
                                // first child MeshFilter so it appears over the fridge item; if
                                // there is no MeshFilter, the copy keeps its last transform.
                                // Without a touch object, the copy is placed at the drag position
                                // with identity rotation and unit scale.
                                if (dragComponent.TouchObject != null)
                                {
                                    var meshFilter = dragComponent.TouchObject.GetComponentInChildren<MeshFilter>();
                                    if (meshFilter != null)
                                    {
                                        target.transform.position = meshFilter.transform.position;
                                        target.transform.rotation = meshFilter.transform.rotation;
                                        target.transform.localScale = meshFilter.transform.localScale;
                                    }
                                }
                                else
                                {
                                    target.transform.position = dragComponent.Position;
                                    target.transform.rotation = Quaternion.identity;
                                    target.transform.localScale = Vector3.one;
                                }

                                dragComponent.Target.Value = target;

                                if (entity.HasComponent<Animator>())
                                {
                                    var animator = entity.GetComponent<Animator>();
                                    // The item's animator enters the drag pose, with the Back and
                                    // Spawn flags cleared.
                                    animator.SetBool(AnimatorParameters.Drag, true);
                                    animator.SetBool(AnimatorParameters.Back, false);
                                    animator.SetBool(AnimatorParameters.Spawn, false);

                                }

                                target.SetActive(true);
                                // The copy leaves the pool while it is in use, so another drag of
                                // the same prefab cannot take it.
                                SelectedItems.Remove(target);

                                Pool[fridgeInventory.Substitute] = SelectedItems;
                            }

                        }
                    }).AddTo(Disposer).AddTo(fridgeInventory.Disposer);

                // Two inputs share the release logic: the drag ending while active, and navigation
                // from a Fridge camera target to a non-Fridge one, detected by pairing each stage
                // event with the previous one.
                dragComponent.Dragging
                    .Where(_ => dragComponent.Activate.Value)
                    .DistinctUntilChanged()
                    .Where(b => !b).Select(_ => true)
                    .Merge(EventSystem
                            .OnEvent<StageNavigationEvent>()
                            .Pairwise()
                            .Where(e => e.Previous.CameraTarget.Type == CameraTargetTag.Fridge && e.Current.CameraTarget.Type != CameraTargetTag.Fridge)
                            .Select(_ => true)
                        )
                    .Subscribe(unused =>
                    {
                        IsDragging.Value = false;
                        var isRelease = false;

                        // A drop counts as a release only when a slot is recorded for this drag
                        // object, meaning the pointer is over a slot. The copy then goes back to
                        // the pool at once, and the command adds the ingredient. Otherwise the
                        // copy stays out until the timer below.
                        if (fridgeInventory.Substitute != null && SelectedInventoryEntities.ContainsKey(dragComponent.gameObject))
                        {
                            if (target != null)
                            {
                                target.SetActive(false);
                                Pool[fridgeInventory.Substitute].Add(target);
                                target = null;
                            }
                            isRelease = true;
                            dragComponent.Release = isRelease;
                            dragComponent.Target.Value = null;
                            addToInventoryCommand.Execute();
                        }

                        // After Duration seconds, a leftover copy is returned and the animator
                        // plays Back for a cancelled drop or Spawn for a successful one. If the
                        // release saw count 3 and a new drag raised it to 4 first, the timer
                        // returns early.
                        var releaseDrag = dragStarts;
                        Observable.Timer(System.TimeSpan.FromSeconds(dragComponent.Duration))
                            .Subscribe(_ =>
                            {
                                if (releaseDrag != dragStarts) return;

                                if (fridgeInventory.Substitute != null && target != null)
                                {
                                    target.SetActive(false);
                                    Pool[fridgeInventory.Substitute].Add(target);
                                    target = null;
                                }

                                if (entity.HasComponent<Animator>())
                                {
                                    var animator = entity.GetComponent<Animator>();
                                    animator.SetBool(AnimatorParameters.Drag, false);
                                    if (!isRelease)
                                    {
                                        animator.SetBool(AnimatorParameters.Back, true);
                                    }
                                    else
                                    {
                                        animator.SetBool(AnimatorParameters.Spawn, true);
                                    }
                                }
                            }).AddTo(Disposer).AddTo(fridgeInventory.Disposer);
                    }).AddTo(Disposer).AddTo(fridgeInventory.Disposer);


                dragComponent.OnPointerClickAsObservable()
                    .Where(e => dragComponent.Activate.Value && e.dragging == false)
                    .Subscribe(e =>
                    {
                        // For a click that is not a drag, the empty slot (no ItemPrefab) with the
                        // lowest Id is chosen. If there is none, nothing is recorded, and the
                        // command executed below is filtered out.
                        var tempInventory = InventoryEntities.Entities.Where(es => es.GetComponent<InventoryComponent>().ItemPrefab.Value == null).OrderBy(es => es.Id).FirstOrDefault();

                        if (tempInventory != null)
                        {
                            SelectedInventoryEntities.Add(dragComponent.gameObject, tempInventory);

                            if (Pool.TryGetValue(fridgeInventory.Substitute, out SelectedItems))
                            {
                                foreach (var o in SelectedItems)
                                {
                                    if (o != null)
                                    {
                                        target = o;
                                        break;
                                    }
                                }
                            }

                            if (target != null)
                            {
                                // The copy is set and then cleared at once, so Target subscribers
                                // see it appear and go; the copy stays in the pool list and the
                                // local reference is dropped.
                                dragComponent.Target.Value = target;
                                dragComponent.Target.Value = null;
                                target = null;
                            }

                            if (entity.HasComponent<Animator>())
                            {
                                var animator = entity.GetComponent<Animator>();
                                // The item's animator transform is shrunk to zero scale with Spawn
                                // set.
                                animator.transform.localScale = Vector3.zero;
                                animator.SetBool(AnimatorParameters.Drag, false);
                                animator.SetBool(AnimatorParameters.Spawn, true);
                            }
                        }

                        // Runs even when no slot was found, in which case it is a no-op for this
                        // item.
                        addToInventoryCommand.Execute();

                    }).AddTo(Disposer).AddTo(dragComponent.Disposer);

                addToInventoryCommand
                    .Where(_ => SelectedInventoryEntities.ContainsKey(dragComponent.gameObject))
                    .Subscribe(unused =>
                    {
                        var inventoryEntity = SelectedInventoryEntities[dragComponent.gameObject];
                        var inventoryComponent = inventoryEntity.GetComponent<InventoryComponent>();
                        var animator = inventoryEntity.GetComponent<Animator>();

                        // If the slot already holds an item, Replace is raised for exactly one
                        // frame and lowered on the next.
                        if (inventoryComponent.ItemPrefab.Value != null)
                        {
                            animator.SetBool(AnimatorParameters.Replace, true);

                            Observable.NextFrame()
                                .Subscribe(useless =>
                                {
                                    animator.SetBool(AnimatorParameters.Replace, false);
                                }).AddTo(Disposer).AddTo(inventoryComponent.Disposer);
                        }

                        // A fresh, hidden ingredient instance is created and its scale multiplied
                        // by a random factor in 0.96–1.08 (a base scale of 1 might become 1.02).
                        // Its entity is published with the slot and the ingredient prefab.
                        var go = PrefabFactory.Instantiate(fridgeInventory.Ingredient, transform);
                        var scale = Random.Range(0.96f, 1.08f);
                        go.transform.localScale *= scale;
                        var ingredient = go.GetComponent<EntityBehaviour>().Entity;
                        go.SetActive(false);

                        EventSystem
                            .Publish(new AddIngredientFromFridgeToInventory(inventoryEntity
                                , fridgeInventory.Ingredient
                                , new[] { ingredient }));

                        // Removing the entry makes a later command for the same item do nothing
                        // until a new slot is recorded.
                        SelectedInventoryEntities.Remove(dragComponent.gameObject);
                    }).AddTo(Disposer).AddTo(fridgeInventory.Disposer);


            }).AddTo(Disposer);




        // Hover tracking for inventory slots: events come from all touch areas of an
        // InteractableComponent merged together, or from the slot's own DragComponent when there
        // are none.
        InventoryEntities
            .OnAdd()
            .Subscribe(entity =>
            {
                var dragComponent = entity.GetComponent<DragComponent>();

                System.IObservable<PointerEventData> onPointerEnterObservable = null;
                System.IObservable<PointerEventData> onPointerExitObservable = null;

                if (entity.HasComponent<InteractableComponent>())
                {
                    var interactableComponent = entity.GetComponent<InteractableComponent>();

                    var index = 0;
                    foreach (var touchArea in interactableComponent.TouchAreas)
                    {
                        onPointerEnterObservable = onPointerEnterObservable != null ? onPointerEnterObservable.Merge(touchArea.OnPointerEnterAsObservable()) : touchArea.OnPointerEnterAsObservable();
                        onPointerExitObservable = onPointerExitObservable != null ? onPointerExitObservable.Merge(touchArea.OnPointerExitAsObservable()) : touchArea.OnPointerExitAsObservable();

                        // Touch areas after the first are active only while a drag is in progress;
                        // the first one is left untouched.
                        if(index > 0)
                        {
                            IsDragging
                               .DistinctUntilChanged()
                               .Subscribe(b =>
                               {
                                   touchArea.gameObject.SetActive(b);
                               }).AddTo(Disposer).AddTo(dragComponent.Disposer);
                        }

                        index++;

                    }
                }

                if (onPointerEnterObservable == null)
                {
                    onPointerEnterObservable = dragComponent.OnPointerEnterAsObservable();
                }

                if (onPointerExitObservable == null)
                {
                    onPointerExitObservable = dragComponent.OnPointerExitAsObservable();
                }

                // pointerPress is the object the press started on, so entering a slot mid-drag
                // records or overwrites that slot as the destination for the dragged item. Leaving
                // a slot removes the entry again.
                onPointerEnterObservable
                    .Where(e => e.pointerPress != null)
                    .Subscribe(e =>
                    {
                        if (SelectedInventoryEntities.ContainsKey(e.pointerPress))
                        {
                            SelectedInventoryEntities[e.pointerPress] = entity;
                        }
                        else
                        {
                            SelectedInventoryEntities.Add(e.pointerPress, entity);
                        }
                    }).AddTo(Disposer).AddTo(dragComponent.Disposer);

                onPointerExitObservable
                    .Where(e => e.pointerPress != null && SelectedInventoryEntities.ContainsKey(e.pointerPress))
                    .Subscribe(e =>
                    {
                        SelectedInventoryEntities.Remove(e.pointerPress);
                    }).AddTo(Disposer).AddTo(dragComponent.Disposer);

            }).AddTo(Disposer);


    }
}
