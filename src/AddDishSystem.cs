/*
 * Handles the "add to dish" step. When an entity with both AddDishComponent and StageToggle
 * appears, the system watches its toggle. Each time the toggle turns on and a target is set, it
 * fetches a dish and parents it under the target. It then matches the dish's ingredient list
 * against the absorb area and the container, and publishes the final list in an AddToDishEvent.
 * The toggle is switched back off on the next frame. Subscriptions end with the system's Disposer
 * or with the component's Disposer.
 */
using UnityEngine;
using System.Linq;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using Zenject;

/// <summary>
/// Event carrying the dish's ingredient transforms after each reconciliation; the params
/// constructor accepts either an array or separate transforms.
/// </summary>
public class AddToDishEvent
{
    public Transform[] Ingredients;

    public AddToDishEvent(params Transform[] ingredients)
    {
        Ingredients = ingredients;
    }
}

public class AddDishSystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem { get; set; }
    
    [Inject]
    public DishEntities DishEntities { get; set; }

    IGroup AddDishEntities;
    /// <summary>
    /// Searched for a deformable sauce that has no RiceComponent; that sauce decides whether sauce
    /// mush may join the dish.
    /// </summary>
    IGroup SauceEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        AddDishEntities = CreateGroup(typeof(AddDishComponent), typeof(StageToggle));
        SauceEntities = CreateGroup(typeof(DeformableSauceComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        AddDishEntities.OnAdd().Subscribe(entity => {
            var addDish = entity.GetComponent<AddDishComponent>();
            var toggle = entity.GetComponent<StageToggle>();

            // The search runs from the parent, so it can find an AbsorbComponent on the parent
            // itself or on any child. When none is found, the pruning of outside items is skipped.
            var absorb = addDish.transform.parent.GetComponentInChildren<AbsorbComponent>();

            toggle.isOn
            .DistinctUntilChanged()
            .Where(_ => addDish.Target != null)
            .Subscribe(b => {
                if (b) {

                    // If no dish is returned, all ingredient work is skipped, but the toggle is
                    // still reset below.
                    var dish = DishEntities.GetDishAsync();
                    if (dish != null) {

                        // Gestion du dish
                        dish.transform.SetParent(addDish.Target.Value);
                        dish.transform.localPosition = Vector3.zero;

                        // Gestion des ingrédients

                        if (absorb != null) {
                            // Both events are published before OutsideItems is read for the
                            // pruning loop.
                            EventSystem.Publish(new CheckInContainerEvent());
                            EventSystem.Publish(new WillRemoveEvent(absorb.OutsideItems.ToArray(), absorb.Items.ToArray()));
                            // Remove les ingrédients dans dish qui ne sont plus dans le Absorb

                            for (int i = dish.Ingredients.Count - 1; i >= 0; i--) {
                                if (dish.Ingredients[i] != null && absorb.OutsideItems.Contains(dish.Ingredients[i].gameObject)) {
                                    dish.Ingredients.RemoveAt(i);
                                }
                            }
                        }

                        for (int i = 0; i < dish.Ingredients.Count; i++) {
                            // Null or inactive ingredients are skipped but stay in the list.
                            if (dish.Ingredients[i] == null || !dish.Ingredients[i].gameObject.activeSelf) continue;

                            // Ingredients outside the container are moved into it: their
                            // velocities are zeroed, they are reparented, and they are placed at
                            // the anchor plus Offset plus a random per-axis spread.
                            if (!dish.Ingredients[i].IsChildOf(addDish.Container.Value)) {

                                foreach (var rigidbody in dish.Ingredients[i].GetComponentsInChildren<Rigidbody>()) {
                                    rigidbody.velocity = Vector3.zero;
                                }

                                dish.Ingredients[i].SetParent(addDish.Container.Value);

                                // Each axis is drawn from its own min/max range; for example,
                                // SpreadX from -0.1 to 0.1 shifts x by at most 0.1 either way.
                                var spread = new Vector3(Random.Range(addDish.InputAnchor.SpreadX.MinValue, addDish.InputAnchor.SpreadX.MaxValue), Random.Range(addDish.InputAnchor.SpreadY.MinValue, addDish.InputAnchor.SpreadY.MaxValue), Random.Range(addDish.InputAnchor.SpreadZ.MinValue, addDish.InputAnchor.SpreadZ.MaxValue));
                                dish.Ingredients[i].position = addDish.InputAnchor.InputAnchor.position + addDish.Offset + spread;
                            }
                        }

                        // Takes the first sauce entity without RiceComponent, or null if there is
                        // none; with null, sauce mush is never held back.
                        var sauce = SauceEntities.Entities.Where(en => en.HasComponent<DeformableSauceComponent>() && !en.HasComponent<RiceComponent>()).Select(en => en.GetComponent<DeformableSauceComponent>()).FirstOrDefault();
                        // Add des ingrédients qui ne sont pas déjà dans le dish
                        for (int i = 0; i < addDish.Container.Value.childCount; i++) {
                            var child = addDish.Container.Value.GetChild(i);

                            // The Contains check prevents duplicates, so children moved in by the
                            // loop above are not added again.
                            if (!dish.Ingredients.Contains(child)) {
                                SauceMushComponent sauceMush = child.GetComponent<SauceMushComponent>();
                                // Sauce mush is left out until the sauce reaches Completed; it can
                                // still be added on a later toggle.
                                if (sauceMush != null && sauce != null && sauce.State.Value != SauceState.Completed) continue;
                                
                                dish.Ingredients.Add(child);

                                // Declared before it is assigned so the handler can dispose of its
                                // own subscription once the undo matches.
                                System.IDisposable undoDisposer = null;

                                // TakeWhile ends the subscription at the first undo event that
                                // arrives after the child has been destroyed.
                                undoDisposer = EventSystem.OnEvent<UndoIngredientEvent>().TakeWhile(_ => child != null).Subscribe(e => {
                                    // An undo matches when the entity's first view transform is
                                    // this child.
                                    if (e.Entity.HasComponent<ViewComponent>() && e.Entity.GetComponent<ViewComponent>().Transforms[0] == child) {
                                        dish.Ingredients.Remove(child);
                                        undoDisposer?.Dispose();
                                    }
                                }).AddTo(Disposer);
                            }
                        }
                        // Published on every pass that has a dish, even if the list did not
                        // change.
                        EventSystem.Publish(new AddToDishEvent(dish.Ingredients.ToArray()));
                    }

                    // Reset du toggle
                    Observable.NextFrame().Subscribe(_ => {
                        toggle.IsOn = false;
                    }).AddTo(Disposer).AddTo(toggle.Disposer);
                }
            }).AddTo(Disposer).AddTo(addDish.Disposer);
        }).AddTo(Disposer);
    }
}
