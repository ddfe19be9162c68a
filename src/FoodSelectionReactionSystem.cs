/*
 * Makes seated customers react to food dragged out of the fridge while the camera rests on it.
 * Each added camera entity's distinct state changes drive the flow: idle on a fridge target flags
 * customers as watching and subscribes to drag targets of fridge inventory items, and any other
 * state unflags them. Each selected item is scored against every seated customer's likes and
 * dislikes, written into their animators, then reset by one-shot listeners on the
 * ChooseIngredients animator state.
 */
using UnityEngine;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class FoodSelectionReactionSystem : SystemBehaviour
{
    IGroup fridgeInventoryEntities;
    IGroup characters;

    [Inject]
    SeatedCustomers SeatedCustomers;

    [Inject]
    public CameraEntities CameraEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.fridgeInventoryEntities = CreateGroup(typeof(InventoryItemComponent), typeof(DragComponent));
        this.characters = CreateGroup(typeof(ViewComponent), typeof(CharacterComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // selections is emptied on every camera state change, so a selection subscription lives
        // only while the camera stays idle on the fridge; reactions is emptied on every new
        // selection, dropping reset listeners left from the previous one.
        var selections = new CompositeDisposable();
        var reactions = new CompositeDisposable();

        CameraEntities.OnAdd()
            .Subscribe(entity =>
            {
                var cameraComponent = entity.GetComponent<CameraComponent>();

                cameraComponent.State
                    .DistinctUntilChanged()
                    .Subscribe(state =>
                    {
                        // Clearing before the branch also ends selection handling when the camera
                        // leaves the fridge or starts moving; without it each return to the fridge
                        // would stack another subscriber and customers would react once per
                        // stacked subscriber.
                        selections.Clear();
                        if (state == CameraState.Idle && cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Fridge)
                        {
                            foreach (var seatedCustomer in SeatedCustomers.Entities)
                            {
                                Animator animator = seatedCustomer.GetComponent<Animator>();

                                // Only animators that define WatchingFridge are touched, so
                                // customers whose controller lacks the parameter are skipped.
                                if (animator.HasParameter(AnimatorParameters.WatchingFridge))
                                {
                                    animator.SetBool(AnimatorParameters.WatchingFridge, true);
                                }
                            }

                            System.IObservable<GameObject> selectedFood =
                            this.fridgeInventoryEntities
                                .OnAdd()
                                .SelectMany(e =>
                                {
                                    var component = e.GetComponent<DragComponent>();
                                    // Skip(1) drops the first value each item's target stream
                                    // emits, so only a later change to a non-null target counts as
                                    // picking that item; SelectMany merges the streams of every
                                    // added item into one.
                                    var stream = component.Target.Skip(1).Where(t => t != null);
                                    return stream;
                                });

                            selectedFood
                                .Subscribe(selection =>
                                {
                                    // Each customer keeps only the reset listeners of the newest
                                    // selection instead of gathering one pair per selection.
                                    reactions.Clear();

                                    var selectionFoodType = selection.GetComponent<FoodTypeComponent>().Type;

                                    foreach (var seatedCustomer in SeatedCustomers.Entities)
                                    {
                                        var customerComponent = seatedCustomer.GetComponent<CharacterComponent>();

                                        // Likes are checked before dislikes, so a food in both
                                        // lists scores 1; a customer who dislikes the selected
                                        // type gets -1, one with no opinion gets 0, and that value
                                        // goes to CurrentAffectionLevel.
                                        int foodAffectionChange = 0;
                                        if (customerComponent.FoodLikes.Contains(selectionFoodType))
                                        {
                                            foodAffectionChange = 1;
                                        }
                                        else if (customerComponent.FoodDislikes.Contains(selectionFoodType))
                                        {
                                            foodAffectionChange = -1;
                                        }

                                        var animator = seatedCustomer.GetComponent<Animator>();
                                        animator.SetBool(AnimatorParameters.ReactionToSelection, true);
                                        animator.SetInteger(AnimatorParameters.CurrentAffectionLevel, foodAffectionChange);

                                        // First() makes this fire once, when this customer's
                                        // animator enters ChooseIngredients; disposing any of the
                                        // system, the camera component, the reactions set or the
                                        // animator's GameObject cancels it.
                                        EventSystem.OnEvent<AnimatorStateEvent>()
                                            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Enter && evt.PathHash == CharacterStates.ChooseIngredients)
                                            .First()
                                            .ObserveOnMainThread()
                                            .Subscribe(_ => animator.SetBool(AnimatorParameters.ReactionToSelection, false))
                                            .AddTo(this.Disposer)
                                            .AddTo(cameraComponent.Disposer)
                                            .AddTo(reactions)
                                            .AddTo(animator);

                                        // On leaving ChooseIngredients both reaction parameters
                                        // are reset: affection back to the neutral 0 and the flag
                                        // cleared.
                                        EventSystem.OnEvent<AnimatorStateEvent>()
                                            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Exit && evt.PathHash == CharacterStates.ChooseIngredients)
                                            .First()
                                            .ObserveOnMainThread()
                                            .Subscribe(_ =>
                                            {
                                                animator.SetInteger(AnimatorParameters.CurrentAffectionLevel, 0);
                                                animator.SetBool(AnimatorParameters.ReactionToSelection, false);
                                            })
                                            .AddTo(this.Disposer)
                                            .AddTo(cameraComponent.Disposer)
                                            .AddTo(reactions)
                                            .AddTo(animator);
                                    }
                                })
                                .AddTo(Disposer)
                                .AddTo(cameraComponent.Disposer)
                                .AddTo(selections);
                        }
                        else
                        {
                            // Any state other than idle on the fridge, including the camera
                            // starting to move away, clears WatchingFridge on customers that have
                            // it.
                            foreach (var seatedCustomer in SeatedCustomers.Entities)
                            {
                                Animator animator = seatedCustomer.GetComponent<Animator>();

                                if (animator.HasParameter(AnimatorParameters.WatchingFridge))
                                {
                                    animator.SetBool(AnimatorParameters.WatchingFridge, false);
                                }
                            }
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(cameraComponent.Disposer);
            })
            .AddTo(Disposer);
    }
}
