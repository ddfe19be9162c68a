/*
 * Builds an undo history for a step-and-stage cooking flow and rolls it back. Object-add events,
 * inventory snapshots taken on entering Step3, and cut pieces from outside food are each kept in
 * their own list. When the current step/stage moves to an earlier position, UndoAsync removes
 * every recorded object from that position on. If a snapshot for the target exists,
 * UndoInventoryAsync deserializes the inventories and RecoverItemsAsync restores their items. The
 * undo toggle separately pops the newest cut piece and restores it from its inventory data.
 * BackComponent.IsUndoing is the shared flag that defers snapshots and the undo panel while a
 * restore runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using Zenject;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UndoSystem : SystemBehaviour
{
    [Inject] public InventoryEntities InventoryEntities { get; set; }
    [Inject] public StageToggleEntities StageToggleEntities { get; set; }
    [Inject] public StageNavigationEntities StageNavigationEntities { get; set; }
    [Inject] public CameraEntities CameraEntities { get; set; }
    [Inject] StreamSystem StreamSystem { get; set; }

    public StageToggle UndoPanelToggle;
    public StageToggle UndoToggle;
    public BackComponent BackComponent;
    /// <summary>
    /// Last step/stage seen, passed to UndoAsync so it can spot a Step4-to-None return that needs a
    /// one-second wait.
    /// </summary>
    private StepStage previousState = new StepStage(Step.None, Stage.Stage1);
    /// <summary>
    /// Step/stage in which the newest piece was recorded; the undo panel only shows while the
    /// current step/stage equals it.
    /// </summary>
    private StepStage revocableState = new StepStage(Step.None, Stage.Stage1);
    /// <summary>
    /// Linear position of the previous step/stage; a smaller new position means the user moved
    /// back.
    /// </summary>
    private int previousIndex = 0;
    /// <summary>
    /// Count of Stage names, used as the stride that orders positions by step first, then stage.
    /// </summary>
    readonly int StageLength = Enum.GetNames(typeof(Stage)).Length;

    /// <summary>
    /// Serialized inventory snapshots, at most one per step/stage because a new snapshot replaces
    /// the old one for the same pair.
    /// </summary>
    List<UndoInventories> InventoryRecord = new List<UndoInventories>();
    /// <summary>
    /// Objects added per step/stage; UndoAsync removes the entries it rolls back, and a return to
    /// Step.None empties the list.
    /// </summary>
    List<UndoObject> ObjectRecord = new List<UndoObject>();
    /// <summary>
    /// Stack of cut pieces for the undo toggle, newest at the end.
    /// </summary>
    List<AlphaECS.IEntity> IngredientRecord = new List<AlphaECS.IEntity>();

    AlphaECS.IGroup outsideFood;
    AlphaECS.IGroup dishes;

    /// <summary>
    /// A frame is yielded when a loop counter is a multiple of this, so 1 yields every iteration
    /// and 2 every other one; zero would make the modulo throw.
    /// </summary>
    [SerializeField] int asyncOpBuffer = 1;
    private readonly WaitForSeconds WaitForOneSecond = new WaitForSeconds(1f);
    /// <summary>
    /// Holds only the pending panel reopen, so a newer SetUndoPanelActive call can cancel it.
    /// </summary>
    private readonly CompositeDisposable UndoPanelDisposer = new CompositeDisposable();

	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
        // These groups feed the piece tracking and the dish cleanup below.
        outsideFood = CreateGroup(typeof(OutsideFoodComponent));
        dishes = CreateGroup(typeof(DishComponent));
    }

    public override void OnEnable()
	{
		base.OnEnable();

        // Ask the Stream System when a recipe has faded out to clear out pooled elements (like ice cubes)
        StreamSystem.RecipeStartedAndFaded.Where(e => e != null).
            Subscribe(_ =>
            {
                // Children are copied into a list first so destroying them does not shift the
                // indexes being walked; they include objects UndoAsync parked under this
                // transform.
                var children = new List<GameObject>();
                for (int i = 0; i < transform.childCount; ++i)
                {
                    children.Add(transform.GetChild(i).gameObject);
                }

                StartCoroutine(DestroyUtilities.Destroy(children));
            })
            .AddTo(Disposer);
        
        StageNavigationEntities.CurrentStepStage.DistinctUntilChanged().Subscribe(state =>
        {
            // With three stages, step value 2 and stage value 1 give 2 * 3 + 1 = 7, which sorts
            // after every stage of step value 1.
            int index = StageLength * (int)state.Step + (int)state.Stage;
            // Only a move to an earlier position starts a rollback; forward moves just update the
            // tracking fields, and repeats are filtered out above.
            if (previousIndex > index)
            {
                // Undo Async operation
                StartCoroutine(UndoAsync(previousState, state, index));
            }
            // This runs after UndoAsync has taken its object list, since a coroutine runs up to
            // its first yield inside StartCoroutine.
            if (state.Step == Step.None)
            {
                // On Start, Clear Records
                ObjectRecord.Clear();
                InventoryRecord.Clear();
            }
            
            previousIndex = index;
            previousState = state;
        }).AddTo(Disposer);

        // Register Add Ingredients event
        EventSystem.OnEvent<CheeseAddRecord>().Select(e => e.Target)
            .Merge(EventSystem.OnEvent<SauceAddRecord>().Select(e => e.Target))
            .Merge(EventSystem.OnEvent<RecordLettuceAdd>().Select(e => e.target))
            .Merge(EventSystem.OnEvent<PastaAddRecord>().Select(e => e.Target))
            .Merge(EventSystem.OnEvent<CondimentAddedRecord>().Select(e => e.Target))
            .Merge(EventSystem.OnEvent<RecordStickDecorationAdd>().Select(e => e.Target))
            .Merge(EventSystem.OnEvent<RiceAddRecord>().Select(e => e.Target))
            .Merge(EventSystem.OnEvent<WokCurryAddRecord>().Select(e => e.Target))
            .Merge(EventSystem.OnEvent<PastaSauceAddRecord>().Select(e => e.Target))
            .Subscribe(go => ObjectRecord.Add(new UndoObject(StageNavigationEntities.CurrentStepStage.Value, go, true)))
            .AddTo(Disposer);

        // Plain ingredient adds pass false, so UndoAsync disables these objects and parks them
        // under this transform instead of destroying them.
        EventSystem.OnEvent<RecordIngredientAdd>().Select(e => e.Target)
            .Subscribe(go => ObjectRecord.Add(new UndoObject(StageNavigationEntities.CurrentStepStage.Value, go, false)))
            .AddTo(Disposer);

        // Serializable Ignore Types
        Type[] ignorableTypes = new Type[]
        {
            typeof(InteractableComponent),
            typeof(ObservableTriggerBase),
            typeof(AnimationEvents),
            typeof(DragComponent),
            typeof(Animator),
            typeof(Button),
            typeof(Image),
            typeof(GravityScaleComponent)
        };

        // Snapshots the inventories whenever Step3 is entered and when the kitchen finishes
        // opening, keyed by the step/stage at that moment.
        EventSystem.OnEvent<StepStageChangedEvent>().Where(e => e.State.Step == Step.Step3).Select(e => e.State)
            .Merge(EventSystem.OnEvent<OpenKitchenFinished>().Select(_ => StageNavigationEntities.CurrentStepStage.Value))
            .Subscribe(state =>
            {
            // The snapshot waits for IsUndoing to be false, so a half-restored inventory is never
            // captured; FirstOrDefault makes each wait fire once.
            BackComponent.IsUndoing
                .DistinctUntilChanged()
                .Where(b => !b)
                .FirstOrDefault()
                .Subscribe(_ =>
                {
                    // Replaces any earlier snapshot of this step/stage.
                    InventoryRecord.RemoveAll(i => i.State.Step == state.Step && i.State.Stage == state.Stage);

                        var inventories = new List<string>();
                        foreach (var entity in InventoryEntities.Entities)
                        {
                    // The listed component types are left out of the serialized text, so restoring
                    // a snapshot does not overwrite them.
                    inventories.Add(entity.Serialize(ignoredTypes: ignorableTypes));
                        }
                        InventoryRecord.Add(new UndoInventories(state, inventories));
                }).AddTo(Disposer);
        }).AddTo(Disposer);

        // Register Remove Ingredients (through cut slice)
        outsideFood.OnAdd().
            Subscribe(entity =>
            {
                var view = entity.GetComponent<ViewComponent>();
                var outsideFoodComponent = entity.GetComponent<OutsideFoodComponent>();

                // One frame after a piece joins the food's Pieces, it is pushed as the newest undo
                // target and the panel is refreshed.
                outsideFoodComponent.Pieces.ObserveAdd().DelayFrame(1).Subscribe(e =>
                {
                    IngredientRecord.Add(e.Value);
                    // Moving to another step/stage afterwards hides the panel through the
                    // comparison in SetUndoPanelActive.
                    revocableState = StageNavigationEntities.CurrentStepStage.Value;
                    SetUndoPanelActive();

                    var ingredientView = e.Value.GetComponent<ViewComponent>();
                    if (ingredientView == null)
                        return;

                    // Normally, we just specify that the remove is based on destroy.
                    // However, because of the way piping/shredding is implemented
                    // One of ingredient disables another(to make a smooth transition),
                    // need to specially deal with this kind of disable event.
                    ingredientView.Transforms[0].
                        OnDisableAsObservable().
                        Where(_ => view.Transforms[0] != null && view.Transforms[0].gameObject.activeSelf).
                        Subscribe(_ =>
                        {
                            // A piece disabled while its source food is still active counts as
                            // consumed, so it leaves the stack.
                            IngredientRecord.Remove(e.Value);
                            SetUndoPanelActive();
                        })
                        .AddTo(Disposer)
                        .AddTo(outsideFoodComponent.Disposer)
                        .AddTo(ingredientView.Disposer);
                }).
                AddTo(Disposer).
                AddTo(view.Disposer);

                outsideFoodComponent.Pieces.ObserveRemove().Subscribe(e =>
                {
                    // Pieces taken out of the food are no longer undoable.
                    IngredientRecord.Remove(e.Value);
                    SetUndoPanelActive();
                }).
                AddTo(Disposer).
                AddTo(outsideFoodComponent.Disposer);

                outsideFoodComponent.OnDestroyAsObservable().Subscribe(_ =>
                {
                    if (EcsApplication.IsQuitting) return;
                    // Pieces that lost their view go first, which also keeps the next lookup from
                    // reading a missing view.
                    IngredientRecord.RemoveAll(e => e.GetComponent<ViewComponent>() == null);
                    var ingredients = dishes.Entities.SelectMany(e => e.GetComponent<DishComponent>().Ingredients);
                    // Pieces already among any dish's ingredients are dropped from the stack.
                    IngredientRecord.RemoveAll(e => ingredients.Contains(e.GetComponent<ViewComponent>().Transforms[0]));
                }).AddTo(Disposer);
            }).
            AddTo(Disposer);


        // Undo ingredient
        UndoToggle.OnPointerClickAsObservable().Select(_=>true)
            .Merge(UndoToggle.isOn.DistinctUntilChanged())
            .Where(b=>b)
            .Subscribe(_ =>
            {
                // Pops from the end until it finds a piece with an active view and a slice that is
                // not tweening; every popped entry is discarded, including inactive or tweening
                // ones.
                AlphaECS.IEntity lastEntity = null;
                SliceComponent lastSlice = null;
                while ((
                    lastSlice == null ||
                    (lastSlice != null && lastSlice.IsTweening)) &&
                    IngredientRecord.Count > 0)
                {
                    lastEntity = IngredientRecord.LastOrDefault();

                    // If none of previous entity had view, it skip and return that it was not restored.
                    if(lastEntity != null)
                    {
                        var view = lastEntity.GetComponent<ViewComponent>();
                        if (view != null && view.Transforms[0] != null && view.Transforms[0].gameObject.activeSelf)
                        {
                            lastSlice = lastEntity.GetComponent<SliceComponent>();
                        }
                    }
                    IngredientRecord.Remove(lastEntity);
                }

                // Nothing is restored when the stack ran out before such a piece was found.
                if (lastEntity != null && lastSlice != null && !lastSlice.IsTweening)
                {
                    // ItemData and ItemEntities are parallel lists, so the entity's position in
                    // the holding inventory selects the data it is reset from.
                    InventoryComponent inventory = InventoryEntities.Entities.Select(e => e.GetComponent<InventoryComponent>()).
                        Where(i => i.ItemEntities.Contains(lastEntity)).FirstOrDefault();

                    if (inventory != null)
                    {
                        foreach (var data in inventory.ItemData)
                        {
                            int index = inventory.ItemData.IndexOf(data);
                            if (inventory.ItemEntities[index] == lastEntity)
                            {
                                lastEntity.Deserialize(data);
                                break;
                            }
                        }
                    }

                    // Listeners get the restored entity.
                    EventSystem.Publish(new UndoIngredientEvent(lastEntity));
                }

                // Turn the toggle back off on the next frame
                Observable.NextFrame()
                    .Where(__ => UndoToggle.IsOn)
                    .Subscribe(__ =>
                    {
                        // Resetting isOn lets the next press pass DistinctUntilChanged again, so
                        // the toggle acts as a one-shot button.
                        UndoToggle.IsOn = false;
                    })
                    .AddTo(Disposer)
                    .AddTo(UndoToggle.Disposer);
            }).
            AddTo(Disposer);

        // Show that no interaction allowed if undo button clicked
        UndoToggle.OnPointerDownAsObservable().
            Where(_ => BackComponent != null && BackComponent.InputBlocker != null).
            Subscribe(_ =>
            {
                // The blocker stays on only between pointer down and pointer up on the undo
                // toggle.
                BackComponent.InputBlocker.enabled = true;
            }).
            AddTo(Disposer);
        UndoToggle.OnPointerUpAsObservable().
            Where(_ => BackComponent != null && BackComponent.InputBlocker != null).
            Subscribe(_ =>
            {
                BackComponent.InputBlocker.enabled = false;
            }).
            AddTo(Disposer);

        // Sets the panel's state once at enable.
        SetUndoPanelActive();
        EventSystem.OnEvent<ItemProcessedEvent>().
            DelayFrame(2).
            Subscribe(_ =>
            {
                // Two frames after an item is processed, the stack is emptied and the panel
                // hidden.
                IngredientRecord.Clear();
                UndoPanelToggle.IsOn = false;
            }).
            AddTo(Disposer);

        // The inventory panel toggle is fetched asynchronously; whenever it turns off, the undo
        // panel turns off too.
        var paneltask = StageToggleEntities.GetStageToggleAsync("InventoryPanel", true);
        paneltask.Subscribe((inventoryPanel) =>
        {
            inventoryPanel.isOn.DistinctUntilChanged().
                Where(b => !b).
                Subscribe(_ => UndoPanelToggle.IsOn = false).
                AddTo(Disposer).
                AddTo(inventoryPanel.Disposer);
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Rolls back from previousState to the earlier state, whose position is index: removes
    /// recorded objects, prunes and destroys emptied containers, then restores the snapshot taken
    /// at exactly that position.
    /// </summary>
    IEnumerator UndoAsync(StepStage previousState, StepStage state, int index)
    {
        // Every object recorded at or after the target position is rolled back, not only those
        // from the step just left. They are taken before the wait, as going back to the start
        // clears the records.
        var objects = ObjectRecord.Where(y => StageLength * (int)y.State.Step + (int)y.State.Stage >= index).ToList();
        // Only a Step4-to-None return waits a second before removing objects.
        if (previousState.Step == Step.Step4 && state.Step == Step.None)
        {
            // break counter or restaurant view
            yield return WaitForOneSecond;
        }

        // Containers currently held by inventories; pieces matching rolled-back objects are taken
        // from them, and those left empty are destroyed below.
        var outsideFoods = InventoryEntities.Entities.Select(y => y.GetComponent<InventoryComponent>().ItemContainer.Value).Where(y => y != null).ToList();
        // Newest snapshot taken at exactly the target position; null when none exists, which skips
        // the inventory restore.
        var records = InventoryRecord.Where(y => StageLength * (int)y.State.Step + (int)y.State.Stage == index).LastOrDefault();

        for (int i = 0; i < objects.Count; i++)
        {
            // Objects already destroyed elsewhere are skipped and stay in ObjectRecord.
            if (objects[i].Target == null) continue;
            for (int j = 0; j < outsideFoods.Count; j++)
            {
                // A piece matches when its first view transform is the rolled-back object's
                // transform.
                var pieces = outsideFoods[j].Pieces.Where(p =>
                {
                    return p.HasComponent<ViewComponent>() &&
                            p.GetComponent<ViewComponent>().Transforms[0].Equals(objects[i].Target.transform);
                }).ToList();
                for (int k = 0; k < pieces.Count; k++)
                {
                    outsideFoods[j].Pieces.Remove(pieces[k]);
                }
            }

            if (objects[i].IsDestroy)
            {
                Destroy(objects[i].Target);
            }
            else
            {
                // Parked here, these are destroyed when the next recipe has started and faded.
                objects[i].Target.transform.SetParent(transform);
                objects[i].Target.SetActive(false);
            }
            ObjectRecord.Remove(objects[i]);
        }

        for (int i = 0; i < outsideFoods.Count; i++)
        {
            if (outsideFoods[i].Pieces.Count == 0)
            {
                Destroy(outsideFoods[i].gameObject);
            }
        }

        // Inventories are restored only for a target other than Step.None and a non-empty
        // snapshot; this coroutine waits for the restore to end.
        if (state.Step != Step.None && records != null && records.Inventories != null && records.Inventories.Count > 0)
        {
            yield return StartCoroutine(UndoInventoryAsync(records.Inventories));
        }
    }

    /// <summary>
    /// Restores every inventory entity from a snapshot. Strings are paired with entities by
    /// enumeration order, so the order must match the one at snapshot time and data needs an entry
    /// per entity. Interaction stays disabled and IsUndoing true for the whole run.
    /// </summary>
    IEnumerator UndoInventoryAsync(List<string> data)
    {
        int i = 0;
        foreach (var entity in InventoryEntities.Entities)
        {
            var ivr = entity.GetComponent<InteractableComponent>();
            ivr.IsInteractable.Value = false;
        }
        BackComponent.IsUndoing.Value = true;

        // One frame passes so listeners of IsUndoing and interactability react before any data is
        // replaced.
        yield return null;

        foreach (var entity in InventoryEntities.Entities)
        {
            entity.Deserialize(data[i]);
            var inventory = entity.GetComponent<InventoryComponent>();
            // Each inventory's items are recovered fully before the next inventory is
            // deserialized.
            yield return StartCoroutine(RecoverItemsAsync(inventory));

            // Skip one frame each for several ingredients update.
            if (i % asyncOpBuffer == 0)
                yield return null;

            i++;
        }

        // Clearing IsUndoing releases any waiting snapshot and panel-reopen subscriptions.
        BackComponent.IsUndoing.Value = false;
        yield return null;

        // Interaction comes back one frame after IsUndoing turns false.
        foreach (var entity in InventoryEntities.Entities)
        {
            var ivr = entity.GetComponent<InteractableComponent>();
            ivr.IsInteractable.Value = true;
        }
    }

    /// <summary>
    /// The panel shows only when pieces are stacked, the current step/stage equals revocableState,
    /// the step is Step3 and the first camera is aimed at neither the trash bin nor the fridge. At
    /// least one camera entity must exist.
    /// </summary>
    void SetUndoPanelActive()
    {
        var camera = CameraEntities.Entities.
            Select(entity => entity.GetComponent<CameraComponent>()).
            FirstOrDefault();
        bool v = IngredientRecord.Count > 0 &&
                 revocableState.Step == StageNavigationEntities.CurrentStepStage.Value.Step &&
                 revocableState.Stage == StageNavigationEntities.CurrentStepStage.Value.Stage &&
                 camera.CameraTarget.Value.Type != CameraTargetTag.TrashBin &&
                 camera.CameraTarget.Value.Type != CameraTargetTag.Fridge &&
                 StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step3;

        // Cancels any pending reopen so only the latest decision applies.
        UndoPanelDisposer.Clear();
        // During a restore the panel is hidden now and opened once IsUndoing turns false.
        if (v && BackComponent.IsUndoing.Value)
        {
            UndoPanelToggle.IsOn = false;
            BackComponent.IsUndoing.
                DistinctUntilChanged().
                Where(b => !b).
                FirstOrDefault().
                Subscribe(_ => { UndoPanelToggle.IsOn = true; }).
                AddTo(Disposer).
                AddTo(UndoPanelDisposer).
                AddTo(BackComponent.Disposer).
                AddTo(UndoPanelToggle.Disposer);
        }
        else
        {
            UndoPanelToggle.IsOn = v;
        }
    }

    /// <summary>
    /// Restores an inventory's items by pairing ItemData with ItemEntities by index, yielding
    /// frames as set by asyncOpBuffer.
    /// </summary>
    IEnumerator RecoverItemsAsync(InventoryComponent inventoryComponent)
    {
        for (int i = 0; i < inventoryComponent.ItemData.Count; ++i)
        {
            // More data than entities cancels the whole inventory: it is emptied, a cancel event
            // is published and UndoInventoryEvent is not sent.
            if (i >= inventoryComponent.ItemEntities.Count)	// Enity can be deleted from serialized data to data, and size can be different.
            {
                inventoryComponent.ItemPrefab.Value = null;
                inventoryComponent.SerializedItems.Clear();
                inventoryComponent.ItemData.Clear();
                inventoryComponent.ItemEntities.Clear();
                EventSystem.Publish(new UndoInventoryCanceledEvent());
                yield break;
            }
            var entity = inventoryComponent.ItemEntities[i];
            var data = inventoryComponent.ItemData[i];
            // Only inactive entities whose data is still in SerializedItems are brought back;
            // active ones keep their state.
            if (entity != null && entity.GetComponent<ViewComponent>() != null &&
                !entity.GetComponent<ViewComponent>().Transforms[0].gameObject.activeSelf &&
                 inventoryComponent.SerializedItems.Contains(data))
            {
                inventoryComponent.ItemEntities[i].Deserialize(data);
                EventSystem.Publish(new RecoverIngredientEvent(entity));
            }

            if (i % asyncOpBuffer == 0)
                yield return null;
        }

        // Reached only when every data entry was walked without cancelling.
        EventSystem.Publish(new UndoInventoryEvent(inventoryComponent));
    }
}
