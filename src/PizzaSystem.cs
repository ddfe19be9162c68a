/*
 * Drives the pizza recipe's scene objects from its stage navigation. When enabled it waits for the
 * absorb toggle under "PizzaPlate/Container/Absorb", a stage navigation entity tagged with the
 * pizza recipe, and the "PizzaPlate" toggle, caches their components, and only then subscribes to
 * stage changes. Each stage change creates or repairs the pizza with its dough, sauce and roller,
 * maps the step and stage to a PizzaState, or destroys the pizza. A second subscription per added
 * pizza reacts to that state: at GoIntoOven it strips physics and slicing components from absorbed
 * items, and at Done it reparents them under the dough a frame later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class PizzaSystem : SystemBehaviour
{
    /// <summary>
    /// The component read after each PrefabFactory.Instantiate (PizzaComponent, DoughComponent,
    /// PizzaSauceComponent, PizzaRollerComponent) comes from these prefabs; the pizza is created
    /// under this system's transform and the other three under the pizza's transform.
    /// </summary>
    public GameObject PizzaPrefab;
    public GameObject PizzaDoughPrefab;
    public GameObject PizzaSaucePrefab;
    public GameObject PizzaRollerPrefab;

#pragma warning disable 0649
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    [Inject]
    public InventoryEntities InventoryEntities { get; set; }
#pragma warning restore 0649

    /// <summary>
    /// Entities that are in the Pizza Group.
    /// </summary>
    private IGroup PizzaEntities;

    /// <summary>
    /// Entities that are in the PizzaSauce Group
    /// </summary>
    private IGroup PizzaSauceEntities;

    /// <summary>
    /// Entities that are in the Dough Group
    /// </summary>
    private IGroup DoughEntities;

    /// <summary>
    /// Absorb component of the PizzaPlate.
    /// </summary>
    private AbsorbComponent PizzaAbsorber;

    /// <summary>
    /// Stage navigation of the Pizza recipe.
    /// </summary>
    private StageNavigationComponent PizzaRecipe;

    /// <summary>
    /// Toggle for the stage.
    /// </summary>
    private StageToggle PizzaPlateToggle;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Groups are created here, before the subscriptions in OnEnable and DependenciesLoaded
        // query them.
        PizzaEntities = CreateGroup(typeof(PizzaComponent));
        // An entity joins the sauce group only when it has both DeformableSauceComponent and
        // PizzaSauceComponent.
        PizzaSauceEntities = CreateGroup(typeof(DeformableSauceComponent), typeof(PizzaSauceComponent));
        DoughEntities = CreateGroup(typeof(DoughComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        IObservable<StageToggle> absorbToggleStream = StageToggleEntities.GetStageToggleAsync("PizzaPlate/Container/Absorb");
        // Navigation entities are checked as they are added, and only those whose
        // RecipeTagComponent names the pizza recipe pass.
        IObservable<IEntity> pizzaRecipeStream = StageNavigationEntities.OnAdd().Where(e => e.GetComponent<RecipeTagComponent>().RecipeName == RecipeType.Pizza);
        IObservable<StageToggle> pizzaPlateToggle = StageToggleEntities.GetStageToggleAsync("PizzaPlate");

        // CombineLatest emits once all three streams have emitted, and again whenever any of them
        // emits later; each emission reassigns the cached fields and calls DependenciesLoaded. The
        // bool result is not read.
        absorbToggleStream.CombineLatest(pizzaRecipeStream, pizzaPlateToggle, (absorbToggle, pizzaRecipeEntity, pizzaPlateEntity) =>
        {
            PizzaAbsorber = absorbToggle.GetComponent<AbsorbComponent>();
            PizzaRecipe = pizzaRecipeEntity.GetComponent<StageNavigationComponent>();
            PizzaPlateToggle = pizzaPlateEntity.GetComponent<StageToggle>();
            DependenciesLoaded();
            return true;
        }).Subscribe().AddTo(Disposer);
    }

    /// <summary>
    /// Needs PizzaAbsorber and PizzaRecipe to be set already; its subscriptions are disposed with
    /// this system and also with the recipe navigation or absorber they read from.
    /// </summary>
    private void DependenciesLoaded()
    {
        // Work the Stage Nav.
        PizzaRecipe.CurrentStage.DistinctUntilChanged().Subscribe(stepStage =>
        {
            // Runs once per distinct stage value. Only the first pizza entity is considered; with
            // none, pizza is null and, unless the step is None or Step4, a complete pizza is built
            // below.
            PizzaComponent pizza = PizzaEntities.Entities.Select(e => e.GetComponent<PizzaComponent>()).FirstOrDefault();

            if (pizza != null && stepStage.Step != Step.Step4)
            {
                // A pizza without sauce gets a new one. The old sauce's DeformableSauceComponent
                // is read before all sauce objects are destroyed, so its PreviewMesh carries over
                // to the replacement, whose state is then set to Previous.
                if (pizza.PizzaSauce == null)
                {
                    DeformableSauceComponent previousSauce = PizzaSauceEntities.Entities
                        .Select(entity => entity.GetComponent<DeformableSauceComponent>())
                        .FirstOrDefault();

                    PizzaSauceEntities.Entities.Select(entity => entity.GetComponent<PizzaSauceComponent>())
                        .ForEachRun(psc => Object.Destroy(psc.gameObject));

                    pizza.PizzaSauce = PrefabFactory.Instantiate(PizzaSaucePrefab, pizza.transform).GetComponent<PizzaSauceComponent>();

                    if (previousSauce != null)
                    {
                        DeformableSauceComponent currentSauce = pizza.PizzaSauce.GetComponent<DeformableSauceComponent>();

                        currentSauce.PreviewMesh = previousSauce.PreviewMesh;
                        // SetValueAndForceNotify makes subscribers fire even if the state already
                        // equals Previous.
                        currentSauce.State.SetValueAndForceNotify(SauceState.Previous);
                    }
                }

                // Relies on PizzaState ordering: the sauce is activated for AddedSauce and every
                // later state, such as Baked, but not for Raw or KneadDough.
                if (pizza.PizzaSauce != null && pizza.State.Value >= PizzaState.AddedSauce)
                {
                    pizza.PizzaSauce.gameObject.SetActive(true);
                }

                // Same repair for the dough, but nothing is carried over from the destroyed dough
                // objects.
                if (pizza.PizzaDough == null)
                {
                    DoughEntities.Entities.Select(e => e.GetComponent<DoughComponent>())
                        .ForEachRun(dc => Object.Destroy(dc.gameObject));

                    pizza.PizzaDough = PrefabFactory.Instantiate(PizzaDoughPrefab, pizza.transform).GetComponent<DoughComponent>();
                }
            }
            else if (pizza == null && stepStage.Step != Step.None && stepStage.Step != Step.Step4)
            {
                // A fresh pizza exists from here on, so the step and stage branches below can use
                // it.
                pizza = PrefabFactory.Instantiate(PizzaPrefab, transform).GetComponent<PizzaComponent>();
                pizza.PizzaDough = PrefabFactory.Instantiate(PizzaDoughPrefab, pizza.transform).GetComponent<DoughComponent>();
                pizza.PizzaSauce = PrefabFactory.Instantiate(PizzaSaucePrefab, pizza.transform).GetComponent<PizzaSauceComponent>();
                pizza.PizzaRoller = PrefabFactory.Instantiate(PizzaRollerPrefab, pizza.transform).GetComponent<PizzaRollerComponent>();
            }

            // Step None destroys every pizza entity, not just the first. With no pizza, nothing
            // happens, because no later branch matches None.
            if (stepStage.Step == Step.None && pizza != null)
            {
                PizzaEntities.Entities.Select(p => p.GetComponent<PizzaComponent>())
                    .ForEachRun(p => Object.Destroy(p.gameObject));
                return;
            }

            // The remaining branches each map one step and stage pair to a PizzaState, e.g.
            // Step1/Stage2 sets KneadDough. Pairs not listed, such as any in Step2, leave the
            // state unchanged.
            if (stepStage.Step == Step.Step1 && stepStage.Stage == Stage.Stage1)
            {
                pizza.State.Value = PizzaState.Raw;
                return;
            }

            if (stepStage.Step == Step.Step1 && stepStage.Stage == Stage.Stage2)
            {
                pizza.State.Value = PizzaState.KneadDough;
                return;
            }

            if (stepStage.Step == Step.Step1 && stepStage.Stage == Stage.Stage3)
            {
                pizza.State.Value = PizzaState.AddedSauce;
                return;
            }

            if (stepStage.Step == Step.Step3 && stepStage.Stage == Stage.Stage1)
            {
                pizza.State.Value = PizzaState.AddedCheese;
                return;
            }

            if (stepStage.Step == Step.Step3 && stepStage.Stage == Stage.Stage2)
            {
                // This state change also triggers the GoIntoOven handling in the per-pizza
                // subscription below.
                pizza.State.Value = PizzaState.GoIntoOven;

                // Find all draggable ingredients which are currently in the absorb.
                IEnumerable<Transform> dragging = InventoryEntities.Entities
                    .Select(e => e.GetComponent<DragComponent>())
                    .Where(d => d.Target.Value != null)
                    .Select(d => d.Target.Value.transform);

                // Create an array of all current absorb items while filtering out any that are currently being dragged.
                Transform[] pizzaIngredients = PizzaAbsorber.Items.Select(y => y.transform)
                    .Where(t => !dragging.Any(p => t.IsChildOf(p))).ToArray();

                // dragging is a lazy query that is evaluated again for each absorbed item, and an
                // item is left out when its transform is under any dragged target. The events go
                // out in this order: filtered ingredients, a container check, then the absorber's
                // outside and inside items.
                EventSystem.Publish(new PizzaInTheOven(pizzaIngredients));
                EventSystem.Publish(new CheckInContainerEvent());
                EventSystem.Publish(new WillRemoveEvent(PizzaAbsorber.OutsideItems.ToArray(), PizzaAbsorber.Items.ToArray()));
                return;
            }

            if (stepStage.Step == Step.Step3 && stepStage.Stage == Stage.Stage3)
            {
                // Baked also publishes PizzaBakedEvent from the per-pizza subscription.
                pizza.State.Value = PizzaState.Baked;
                EventSystem.Publish(new RemoveCacheEvent());
                return;
            }

            if (stepStage.Step == Step.Step3 && stepStage.Stage == Stage.Stage4)
            {
                pizza.State.Value = PizzaState.Done;
                return;
            }

            // Step4 destroys only the first pizza found. The repair and creation branches above
            // skip Step4, so nothing is rebuilt.
            if (stepStage.Step == Step.Step4 && pizza != null)
            {
                Object.Destroy(pizza.gameObject);
                return;
            }
        }).AddTo(Disposer).AddTo(PizzaRecipe.Disposer);

        // Handle Absorb on Pizza.
        PizzaEntities.OnAdd().Subscribe(entity =>
        {
            // Each pizza added to the group gets its own state subscription, disposed with the
            // system, the absorber or the pizza.
            PizzaComponent pizzaComponent = entity.GetComponent<PizzaComponent>();

            // Sets the dough's parent to the food and readjusts the new dough's rootbone to have the same parent as the food item.
            // Sets the pizza's sauce to the dough as well.
            // If you just set the transform's parent, the child will conserve its transform and will not have as expected appearance.
            // You have to somewhat orient the skinned mesh renderer after reparenting.
            pizzaComponent.State.DistinctUntilChanged().Subscribe((state) =>
            {
                if (state == PizzaState.GoIntoOven)
                {
                    // Loops by index over the absorber's Items list and skips null entries; each
                    // other item's entity is reached through its EntityBehaviour.
                    for (int i = 0; i < PizzaAbsorber.Items.Count; i++)
                    {
                        if (PizzaAbsorber.Items[i] != null)
                        {
                            IEntity itemIEntity = PizzaAbsorber.Items[i].GetComponent<EntityBehaviour>().Entity;

                            // Clean Up Food Entities.
                            if (itemIEntity.HasComponent<FoodTypeComponent>() && itemIEntity.HasComponent<Rigidbody>())
                            {
                                // Each component is removed from the entity and then destroyed on
                                // the GameObject. Any food item that has a Rigidbody loses it, the
                                // dough included.
                                Rigidbody componentToRemove = itemIEntity.GetComponent<Rigidbody>();
                                itemIEntity.RemoveComponent(componentToRemove);
                                Object.Destroy(componentToRemove);
                            }

                            // The pizza's dough keeps its Sliceable, SliceComponent and
                            // GravityScaleComponent; every other absorbed item loses whichever of
                            // the three it has.
                            if (PizzaAbsorber.Items[i] != pizzaComponent.PizzaDough.gameObject)
                            {
                                if (itemIEntity.HasComponent<Sliceable>())
                                {
                                    Sliceable componentToRemove = itemIEntity.GetComponent<Sliceable>();
                                    itemIEntity.RemoveComponent(componentToRemove);
                                    Object.Destroy(componentToRemove);
                                }
                                if (itemIEntity.HasComponent<SliceComponent>())
                                {
                                    SliceComponent componentToRemove = itemIEntity.GetComponent<SliceComponent>();
                                    itemIEntity.RemoveComponent(componentToRemove);
                                    Object.Destroy(componentToRemove);
                                }
                                if (itemIEntity.HasComponent<GravityScaleComponent>())
                                {
                                    GravityScaleComponent componentToRemove = itemIEntity.GetComponent<GravityScaleComponent>();
                                    itemIEntity.RemoveComponent(componentToRemove);
                                    Object.Destroy(componentToRemove);
                                }
                            }
                        }
                    }
                }
                else if (state == PizzaState.Baked)
                {
                    EventSystem.Publish(new PizzaBakedEvent());
                }
                else if (state == PizzaState.Done)
                {
                    // Delay one frame so raw ingredients dont get carried over due to a UniRx race condition.
                    Observable.TimerFrame(1).Subscribe((_) =>
                    {
                        // The dough moves up to the pizza's parent, and its root bone and the
                        // sauce move under the dough.
                        pizzaComponent.PizzaDough.transform.SetParent(pizzaComponent.transform.parent);
                        pizzaComponent.PizzaDough.GetComponent<SkinnedMeshRenderer>().rootBone.SetParent(pizzaComponent.PizzaDough.transform);
                        pizzaComponent.PizzaSauce.transform.SetParent(pizzaComponent.PizzaDough.transform);

                        for (int i = 0; i < PizzaAbsorber.Items.Count; i++)
                        {
                            GameObject currItem = PizzaAbsorber.Items[i];
                            if (currItem == null)
                            {
                                continue;
                            }
                            IEntity itemIEntity = currItem.GetComponent<EntityBehaviour>().Entity;

                            // The pizza itself and any entity with a DoughComponent are skipped.
                            // Every other non-null item is parented under the dough and loses its
                            // Rigidbody and ForwardPassAgent.
                            if (currItem != pizzaComponent.gameObject && !itemIEntity.HasComponent<DoughComponent>())
                            {
                                currItem.transform.SetParent(pizzaComponent.PizzaDough.transform);
                                Object.Destroy(currItem.GetComponent<Rigidbody>());
                                Object.Destroy(currItem.GetComponent<NobleMuffins.TurboSlicer.Guts.ForwardPassAgent>());
                            }
                        }

                        // Published after the reparenting and carries the pizza's state at that
                        // moment.
                        EventSystem.Publish(new PizzaDoneEvent(pizzaComponent.State.Value));
                    }).AddTo(Disposer).AddTo(PizzaAbsorber.Disposer).AddTo(pizzaComponent.Disposer);
                    return;
                }
            }).AddTo(Disposer).AddTo(PizzaAbsorber.Disposer).AddTo(pizzaComponent.Disposer);
        }).AddTo(Disposer).AddTo(PizzaAbsorber.Disposer);
    }
}
