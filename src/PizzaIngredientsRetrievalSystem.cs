/*
 * Publishes an ObjectRetrievalEvent when a pizza ingredient is dropped too far from the dough. For
 * each drag-tap entity tagged with the pizza recipe, each pizza added after it and each ingredient
 * added after that, it watches the drag flag. When dragging ends on that ingredient, it compares
 * the horizontal distance between the dough and the ingredient's collider with Radius.
 * Subscriptions are tied to the system, pizza and drag-tap disposers.
 */
using AlphaECS.Unity;
using AlphaECS;
using Zenject;
using UniRx;
using UnityEngine;

public class PizzaIngredientsRetrievalSystem : SystemBehaviour
{
    IGroup PizzaEntities;
    IGroup DragTapEntities;
    IGroup IngredientEntities;

    /// <summary>
    /// Maximum drop distance from the dough on the XZ plane, in world units. Height is not counted.
    /// </summary>
    public float Radius = 0.15f;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        PizzaEntities = CreateGroup(typeof(PizzaComponent));
        DragTapEntities = CreateGroup(typeof(DragTapComponent), typeof(RecipeTagComponent));
        IngredientEntities  = CreateGroup(typeof(FoodTypeComponent), typeof(GlossyComponent), typeof(ShapeComponent), typeof(ColorComponent));
    }

    public override void OnEnable() 
    {
        base.OnEnable();

        DragTapEntities.OnAdd().Subscribe(dragTap =>
        {
            DragTapComponent dragTapComponent = dragTap.GetComponent<DragTapComponent>();
            RecipeTagComponent tagComponent = dragTap.GetComponent<RecipeTagComponent>();

            // Drag-tap entities for other recipes get no subscriptions at all.
            if (tagComponent.RecipeName == RecipeType.Pizza)
            {
                PizzaEntities.OnAdd().Subscribe(pizza =>
                {
                    PizzaComponent pizzaComponent = pizza.GetComponent<PizzaComponent>();

                    IngredientEntities.OnAdd().Subscribe(entity =>
                    {
                        var viewComponent = entity.GetComponent<ViewComponent>();
                        var target = viewComponent.Transforms[0];

                        // DistinctUntilChanged passes only changes of the flag. TakeWhile ends the
                        // watch for good once the dough is null when the flag changes. The Where
                        // keeps only releases (false) whose drag target is this ingredient.
                        dragTapComponent.Dragging
                            .DistinctUntilChanged()
                            .TakeWhile( _ => pizzaComponent.PizzaDough != null)
                            .Where(b => !b && 
                                   target != null && 
                                   dragTapComponent.Target.Value == target)
                            .Subscribe(_ =>
                            {
                                // The collider may sit on the ingredient itself or on any child,
                                // and its bounds center is used as the ingredient's position.
                                var collider = target.GetComponentInChildren<Collider>();
                                if (collider != null)
                                {
                                    float distance;
                                    var pizzaPosition = pizzaComponent.PizzaDough.transform.position;
                                    // Example: dough at x 0, z 0 and collider center at x 0.1, z
                                    // 0.12 give sqrt(0.01 + 0.0144) ≈ 0.156. That is above the
                                    // 0.15 default, so the event is published.
                                    distance = Vector2.Distance(new Vector2(pizzaPosition.x, pizzaComponent.PizzaDough.transform.position.z), new Vector2(collider.bounds.center.x, collider.bounds.center.z));

                                    if (distance > Radius)
                                    {
                                        EventSystem.Publish(new ObjectRetrievalEvent(collider, CameraTargetTag.Recipe));
                                    }
                                }
                                

                            })
                          .AddTo(Disposer)
                          .AddTo(pizzaComponent.Disposer)
                          .AddTo(dragTapComponent.Disposer);

                    }).AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer)
                    .AddTo(dragTapComponent.Disposer);

                }).AddTo(Disposer)
                .AddTo(dragTapComponent.Disposer);
            }

        })
		.AddTo(Disposer);
	}
}
