/*
 * Snapshots the pizza's ingredients when the pizza moves forward into the oven or to done, and
 * restores them when its state steps back. When a pizza entity joins its group, three
 * subscriptions are set up for it. One reparents ingredients whose transform is disabled late in
 * the recipe. One serializes each ingredient into UndoData, keyed by the state reached. One reacts
 * to backward transitions by loading the saved data into ingredients of the same food type and
 * destroying the ingredients that are not reused. UndoData is shared by every pizza and keyed only
 * by state, and each subscription is disposed with either the system or the pizza.
 */
using AlphaECS.Unity;
using AlphaECS;
using UniRx;
using UniRx.Triggers;
using Zenject;
using System;
using System.Collections.Generic;
using NobleMuffins.TurboSlicer.Guts;
using UnityEngine;
using System.Linq;

public class PizzaIngredientSystem : SystemBehaviour
{
    private IGroup PizzaEntities;
    private IGroup IngredientEntities;

    /// <summary>
    /// Holds one list of serialized ingredient snapshots per recorded state. The list for a state
    /// is cleared at the start of each new recording for that state, so only the latest snapshot is
    /// kept.
    /// </summary>
    Dictionary<PizzaState, List<PizzaIngredientData>> UndoData = new Dictionary<PizzaState, List<PizzaIngredientData>>();

    /// <summary>
    /// Passed as the second argument to Serialize when recording the Done state. ignoreTypes below
    /// is the same list plus FixedSliceableComponent and is used for every other state.
    /// </summary>
    private Type[] doneTypes = new Type[] { typeof(ObservableDestroyTrigger), typeof(ObservableTriggerBase), typeof(GravityScaleComponent),
                                            typeof(BuoyancyComponent), typeof(ForwardPassAgent), typeof(SliceComponent),
                                            typeof(MeshRenderer), typeof(BoxCollider), typeof(MeshFilter),
                                            typeof(Rigidbody), typeof(Sliceable)
                                        };
    private Type[] ignoreTypes = new Type[] { typeof(ObservableDestroyTrigger), typeof(FixedSliceableComponent), typeof(ObservableTriggerBase), typeof(GravityScaleComponent),
                                            typeof(BuoyancyComponent), typeof(ForwardPassAgent), typeof(SliceComponent),
                                            typeof(MeshRenderer), typeof(BoxCollider), typeof(MeshFilter),
                                            typeof(Rigidbody), typeof(Sliceable)
                                        };

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    [Inject]
    public InventoryEntities InventoryEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        PizzaEntities = CreateGroup(typeof(PizzaComponent));
        IngredientEntities = CreateGroup(typeof(FoodTypeComponent), typeof(GlossyComponent), typeof(ShapeComponent), typeof(ColorComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        PizzaEntities.OnAdd().Subscribe(pizzaEntity =>
        {
            var pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();

            // Runs once for each ingredient added after this pizza's subscription, so every such
            // ingredient gets its own disable watcher.
            IngredientEntities.OnAdd().Subscribe(entity =>
            {
                var viewComponent = entity.GetComponent<ViewComponent>();
                var transform = viewComponent.Transforms[0];

                // TakeWhile ends this watcher for good on the first disable that happens while the
                // pizza's GameObject is inactive in the hierarchy. The Where compares enum values
                // as integers, so it passes only states ordered after GoIntoOven and steps after
                // Step1.
                transform.OnDisableAsObservable()
                    .TakeWhile(_ => pizzaComponent.gameObject.activeInHierarchy)
                    .Where(_ => (int)pizzaComponent.State.Value > (int)PizzaState.GoIntoOven && (int)StageNavigationEntities.CurrentStepStage.Value.Step > (int)Step.Step1)
                    .Subscribe(_ =>
                    {
                        transform.SetParent(pizzaComponent.transform);
                    })
                    .AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer)
                    .AddTo(viewComponent.Disposer);

            }).AddTo(Disposer)
            .AddTo(pizzaComponent.Disposer);

            // Records only on the forward transitions AddedCheese→GoIntoOven and Baked→Done. The
            // merged PizzaDoneEvent can also trigger a recording under whatever state it carries.
            pizzaComponent.State.DistinctUntilChanged().Pairwise()
                .Where(pairwise => (pairwise.Previous == PizzaState.AddedCheese && pairwise.Current == PizzaState.GoIntoOven) ||
                                   (pairwise.Previous == PizzaState.Baked && pairwise.Current == PizzaState.Done))
                .Select(pairwise => pairwise.Current)
                .Merge(EventSystem.OnEvent<PizzaDoneEvent>().Select(e => e.State))
                .Subscribe(
                    state =>
                    {
                        // clear out saved data
                        if (UndoData.ContainsKey(state))
                            UndoData[state].Clear();

                        // get all pieces of non null item containers
                        var activePieces = InventoryEntities.Entities
                            .Select(e => e.GetComponent<InventoryComponent>())
                            .Where(i => i.ItemContainer.Value != null)
                            .SelectMany(i => i.ItemContainer.Value.Pieces).ToArray();

                        foreach (var entity in IngredientEntities.Entities)
                        {
                            var transform = entity.GetComponent<ViewComponent>().Transforms[0];

                            // Ingredients whose first transform is null have no view to snapshot.
                            if (transform == null) continue;

                            // skip over entities still on inventory panel
                            if (activePieces.Any(p => p.GetComponent<ViewComponent>().Transforms[0] == transform)) continue;

                            var shapeComponent = entity.GetComponent<ShapeComponent>();
                            var foodTypeComponent = entity.GetComponent<FoodTypeComponent>();

                            // Stores the current mesh in ShapeComponent before serializing, so the
                            // snapshot carries the mesh as it is now.
                            shapeComponent.ShapeMesh = new SimpleMesh(entity.GetComponent<MeshFilter>().mesh);

                            FixedSliceableComponent fsc;
                            // The FixedSliceableComponent is detached from the entity and
                            // destroyed before serializing, whichever state is being recorded.
                            if (entity.HasComponent<FixedSliceableComponent>())
                            {
                                fsc = entity.GetComponent<FixedSliceableComponent>();
                                entity.RemoveComponent(fsc);
                                GameObject.Destroy(fsc);
                            }

                            if (state == PizzaState.Done)
                            {
                                // This return leaves the whole handler rather than skipping one
                                // ingredient, so nothing more is recorded for this emission.
                                if (pizzaComponent.PizzaDough == null)
                                    return;

                                // For Done, only ingredients under the dough in the hierarchy are
                                // recorded. Their local position, rotation, scale and parent are
                                // copied into TransformDataComponent so the Done→Baked restore can
                                // reapply them.
                                if (transform.IsChildOf(pizzaComponent.PizzaDough.transform))
                                {
                                    var transformDataComponent = entity.GetComponent<TransformDataComponent>();

                                    transformDataComponent.LocalPosition = transform.localPosition;
                                    transformDataComponent.LocalRotation = transform.localRotation;
                                    transformDataComponent.LocalScale = transform.localScale;
                                    transformDataComponent.Parent.Value = transform.parent;

                                    var data = entity.Serialize(null, doneTypes);
                                    RecordUndoData(state, new PizzaIngredientData(foodTypeComponent.Type, data));
                                }
                            }
                            else
                            {
                                // Every other state records every ingredient that is not in an
                                // inventory container, wherever it sits in the hierarchy.
                                var data = entity.Serialize(null, ignoreTypes);
                                RecordUndoData(state, new PizzaIngredientData(foodTypeComponent.Type, data));
                            }
                        }
                    }).AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer);


            // Handles backward transitions. The first branch is empty because the forward
            // transitions are handled by the recording stream above.
            pizzaComponent.State.DistinctUntilChanged().Pairwise().Subscribe(pairwise =>
            {
                if ((pairwise.Previous == PizzaState.AddedCheese && pairwise.Current == PizzaState.GoIntoOven) ||
                    (pairwise.Previous == PizzaState.Baked && pairwise.Current == PizzaState.Done))
                {

                }
                else if (pairwise.Previous == PizzaState.GoIntoOven && pairwise.Current == PizzaState.AddedCheese)
                {
                    // Going back from the oven to cheese re-adds the physics and slicing
                    // components. For each one it reuses an existing Unity component on the
                    // GameObject before adding a new one, and registers it only if the entity
                    // lacks it.
                    IngredientEntities.Entities.ForEachRun(entity =>
                    {
                        var gameObject = entity.GetComponent<ViewComponent>().Transforms[0].gameObject;

                        if (!entity.HasComponent<Rigidbody>())
                        {
                            var rb = gameObject.GetComponent<Rigidbody>();
                            rb = rb != null ? rb : gameObject.AddComponent<Rigidbody>();
                            entity.AddComponent(rb);
                        }

                        if (!entity.HasComponent<Sliceable>())
                        {
                            var sliceable = gameObject.GetComponent<Sliceable>();
                            sliceable = sliceable != null ? sliceable : gameObject.AddComponent<Sliceable>();
                            entity.AddComponent(sliceable);
                        }

                        if (!entity.HasComponent<SliceComponent>())
                        {
                            var slice = gameObject.GetComponent<SliceComponent>();
                            slice = slice != null ? slice : gameObject.AddComponent<SliceComponent>();
                            entity.AddComponent(slice);
                        }

                        if (!entity.HasComponent<GravityScaleComponent>())
                        {
                            var gravity = gameObject.GetComponent<GravityScaleComponent>();
                            gravity = gravity != null ? gravity : gameObject.AddComponent<GravityScaleComponent>();
                            entity.AddComponent(gravity);
                        }
                    });
                }
                else if (pairwise.Previous == PizzaState.Baked &&
                         pairwise.Current == PizzaState.GoIntoOven &&
                         UndoData.ContainsKey(pairwise.Current))
                {
                    // Each snapshot entry claims the first unclaimed ingredient of the same food
                    // type; removing it from this list stops two entries from restoring into one
                    // entity. Pieces still held by an inventory container are left out.
                    var activePieces = InventoryEntities.Entities
                        .Select(e => e.GetComponent<InventoryComponent>())
                        .Where(i => i.ItemContainer.Value != null)
                        .SelectMany(i => i.ItemContainer.Value.Pieces).ToArray();

                    var ReusedList = IngredientEntities.Entities
                        .Where(e => !activePieces.Any(p => p.GetComponent<ViewComponent>().Transforms[0] == e.GetComponent<ViewComponent>().Transforms[0]))
                        .ToList();

                    // Example: the snapshot holds two Cheese entries and three free Cheese
                    // ingredients exist. The first two are restored and the third is destroyed
                    // below. If the list exists but is empty, every free ingredient is destroyed.
                    foreach (var item in UndoData[pairwise.Current])
                    {
                        var entity = ReusedList.Where(e => e.GetComponent<FoodTypeComponent>().Type == item.Type).FirstOrDefault();

                        if (entity != null && !string.IsNullOrEmpty(item.Data))
                        {
                            entity.Deserialize(item.Data);
                            EventSystem.Publish( new UndoPizzaIngredient(entity));
                            // PizzaDough is used here without a null check, unlike in the Done
                            // recording path.
                            entity.GetComponent<ViewComponent>().Transforms[0].SetParent(pizzaComponent.PizzaDough.transform);
                            ReusedList.Remove(entity);
                        }

                    }

                    // Unclaimed entities are ones the snapshot had no entry for, so their
                    // GameObjects are removed.
                    foreach (var entity in ReusedList)
                    {
                        var transform = entity.GetComponent<ViewComponent>().Transforms[0];
                        GameObject.Destroy(transform.gameObject);
                    }

                    ReusedList.Clear();
                }
                else if (pairwise.Previous == PizzaState.Done &&
                         pairwise.Current == PizzaState.Baked &&
                         UndoData.ContainsKey(pairwise.Previous))
                {
                    // Unlike the oven undo, the candidates here include inventory pieces. Only
                    // ingredients whose GameObject is active can be claimed, but every unclaimed
                    // entity in the list is destroyed below.
                    var ReusedList = IngredientEntities.Entities.ToList();

                    foreach (var item in UndoData[pairwise.Previous])
                    {
                        var entity = ReusedList.Where(e => e.GetComponent<ViewComponent>().Transforms[0].gameObject.activeSelf &&
                                                            e.GetComponent<FoodTypeComponent>().Type == item.Type).FirstOrDefault();

                        if (entity != null && !string.IsNullOrEmpty(item.Data))
                        {
                            entity.Deserialize(item.Data);
                            var transform = entity.GetComponent<ViewComponent>().Transforms[0];
                            var transformData = entity.GetComponent<TransformDataComponent>();
                            // Reparenting comes first so that the local values saved from the Done
                            // snapshot are applied relative to the dough.
                            transform.SetParent(pizzaComponent.PizzaDough.transform);
                            transform.localPosition = transformData.LocalPosition;
                            transform.localRotation = transformData.LocalRotation;
                            transform.localScale = transformData.LocalScale;

                            // Published after the transform is restored, so listeners see the
                            // ingredient in its final place.
                            EventSystem.Publish(new UndoPizzaIngredient(entity));
                            ReusedList.Remove(entity);
                        }

                    }

                    foreach (var entity in ReusedList)
                    {
                        var transform = entity.GetComponent<ViewComponent>().Transforms[0];
                        GameObject.Destroy(transform.gameObject);
                    }

                    ReusedList.Clear();
                }

            }).AddTo(Disposer)
            .AddTo(pizzaComponent.Disposer);

        }).AddTo(Disposer);
    }

    /// <summary>
    /// Appends to the list for the state, creating it on first use. The ContainsKey checks in the
    /// undo branches depend on this.
    /// </summary>
    private void RecordUndoData(PizzaState state, PizzaIngredientData data)
    {
        if (UndoData.ContainsKey(state))
        {
            UndoData[state].Add(data);
        }
        else
        {
            var temp = new List<PizzaIngredientData>();
            temp.Add(data);
            UndoData.Add(state, temp);
        }
    }
}
