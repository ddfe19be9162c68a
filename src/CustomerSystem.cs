/*
 * Drives customer characters through a state machine held in each CharacterComponent.State. Global
 * events (a dish or meal finished, a recipe ordered, the food menu opening or closing) write new
 * states onto the injected SeatedCustomers entities or onto an order's customer. A per-customer
 * subscription then turns each state change into Animator flags, StageToggle switches, seat claims
 * and a ParameterRandomizer. The groups are built in Initialize, so OnEnable, which subscribes to
 * them, must run after it. Per-customer subscriptions go into both the system's Disposer and the
 * view's Disposer, so they end with whichever is disposed first.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class CustomerSystem : SystemBehaviour
{
    [Inject]
    SeatedCustomers SeatedCustomers;

    /// <summary>
    /// Holds entities that have all seven listed types; the OnAdd handler below reads each of them
    /// without checking for null.
    /// </summary>
    IGroup Customers;
    IGroup doors;
    IGroup seats;
    IGroup foodOrders;

    public CustomerSystem()
    {
    }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        {
            Customers = base.CreateGroup(typeof (ViewComponent),
                typeof (CharacterComponent),
                typeof (EaterComponent),
                typeof (WalkerComponent),
                typeof (CustomerComponent),
                typeof (Animator),
                typeof (CapsuleCollider));
            doors = base.CreateGroup(typeof (DoorComponent));
            seats = base.CreateGroup(typeof (SeatComponent));
            foodOrders = base.CreateGroup(typeof (FoodOrderComponent));
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        #region Finished Eating
        
        // Each finished dish sends every seated customer back to Sitting. The loop runs over a
        // snapshot taken by ToArray, so later changes to SeatedCustomers do not affect this pass.
        base.EventSystem.OnEvent<FinishedEatingDishEvent>()
        .Subscribe(_ =>
        {
            SeatedCustomers.Entities.ToArray()
            .ForEachRun(e =>
            {
                var c = CharacterState.Sitting;
                e.GetComponent<CharacterComponent>().State.Value = c;
                return c;
            });
        })
        .AddTo(base.Disposer);
        // SelectMany waits on each event's IsBlocked stream: DistinctUntilChanged and Where keep
        // only false, and FirstOrDefault ends after the first one, so customers leave once per
        // meal when it unblocks. If the stream completes without a false value, FirstOrDefault
        // still emits false, and the customers leave then too.
        base.EventSystem.OnEvent<FinishedEatingMealEvent>()
        .SelectMany(evt => evt.IsBlocked.DistinctUntilChanged().Where(isBlocked => isBlocked == false).FirstOrDefault())
        .Subscribe(isBlocked =>
        {
            SeatedCustomers.Entities.ToArray()
            .ForEachRun(e =>
            {
                var c = CharacterState.Leaving;
                e.GetComponent<CharacterComponent>().State.Value = c;
                return c;
            });
        })
        .AddTo(base.Disposer);
        #endregion

        #region Food Orders
        // Each new food order adds two subscriptions that live until the order leaves the group
        // or the system is disposed.
        foodOrders.OnAdd().Subscribe(entity =>
        {
            var foodOrderComponent = entity.GetComponent<FoodOrderComponent>();
            // Matches any preference change listing a FoodMenu enablable with the Maximizing
            // command and moves this order's customer to Ordering; the order's Customer.Value must
            // already be set.
            base.EventSystem.OnEvent<EnablerPreferenceChangedEvent>()
            .Where(evt => evt.Preference.Value != null && evt.Preference.Value.Enablables.Any(ec => ec.Type == EnablableType.FoodMenu && ec.Command == AnimatorCommands.Maximizing))
            .TakeUntil(foodOrders.OnRemove().Where(e => e == entity))
            .Subscribe(_ =>
            {
                foodOrderComponent.Customer.Value.GetComponent<CharacterComponent>().State.Value = CharacterState.Ordering;
            })
            .AddTo(base.Disposer);
            // Minimizing the same menu returns the customer to Sitting, which runs the seat lookup
            // in the per-customer state handler again.
            base.EventSystem.OnEvent<EnablerPreferenceChangedEvent>()
            .Where(evt => evt.Preference.Value != null && evt.Preference.Value.Enablables.Any(ec => ec.Type == EnablableType.FoodMenu && ec.Command == AnimatorCommands.Minimizing))
            .TakeUntil(foodOrders.OnRemove().Where(e => e == entity))
            .Subscribe(_ =>
            {
                foodOrderComponent.Customer.Value.GetComponent<CharacterComponent>().State.Value = CharacterState.Sitting;
            })
            .AddTo(base.Disposer);
        })
        .AddTo(base.Disposer);
        #endregion

        #region Ordered Food
        // A recipe order applies to every seated customer: each records the dish, switches to
        // Waiting and gets a watcher on the dish object's destruction.
        base.EventSystem.OnEvent<RecipeOrderedEvent>()
        .Subscribe(evt =>
        {
            this.SeatedCustomers.Entities.ForEachRun(e =>
            {
                var view = e.GetComponent<ViewComponent>();
                var eater = e.GetComponent<EaterComponent>();
                var character = e.GetComponent<CharacterComponent>();
                eater.CurrentDish = evt.Dish;
                character.State.Value = CharacterState.Waiting;
                
                // when dishes are removed from the table, characters must revert back to sitting
                evt.Dish.OnDestroyAsObservable()
                .Where(_ =>
                {
                    // The state check stops a destroyed dish from pulling a customer who has moved
                    // on, for example to Leaving, back to Sitting.
                    return character.State.Value == CharacterState.Waiting || character.State.Value == CharacterState.Feeding;
                })
                .Subscribe(_ =>
                {
                    character.State.Value = CharacterState.Sitting;
                })
                .AddTo(base.Disposer)
                .AddTo(view.Disposer);
            });
        })
        .AddTo(base.Disposer);
        #endregion

        Customers.OnAdd()
        .Subscribe(entity =>
        {
            var viewComponent = entity.GetComponent<ViewComponent>();
            var animator = entity.GetComponent<Animator>();
            var walker = entity.GetComponent<WalkerComponent>();
            var customer = entity.GetComponent<CustomerComponent>();
            var character = entity.GetComponent<CharacterComponent>();
            
            #region Moving
            // Because of DistinctUntilChanged, repeated writes of the same state, such as Sitting
            // from every FinishedEatingDishEvent, run this handler only once. Ordered is cleared
            // on every change and set again only by Waiting below.
            character.State
            .DistinctUntilChanged()
            .Subscribe(delegate (CharacterState s)
            {
                animator.SetBool(AnimatorParameters.Ordered, false);

                // With no randomizer present, entering Sitting or Ordering adds one. With one
                // present, any state change removes it, so going from Sitting straight to Ordering
                // leaves none until the next change into Sitting or Ordering.
                if (!entity.HasComponent<ParameterRandomizer>() &&
                (s == CharacterState.Sitting || s == CharacterState.Ordering))
                {
                    // The randomizer sits on the first view transform's GameObject and is also
                    // added to the entity so HasComponent can find it; delay and interval are both
                    // 12.
                    var pr = viewComponent.Transforms[0].gameObject.AddComponent<ParameterRandomizer>();
                    pr.Delay = 12f;
                    pr.Interval = 12f;
                    pr.ParameterName = AnimatorParameters.RandomReactionString;
                    pr.Initialize(base.EventSystem);
                    entity.AddComponent(pr);
                }
                else if (entity.HasComponent<ParameterRandomizer>())
                {
                    var pr = entity.GetComponent<ParameterRandomizer>();
                    entity.RemoveComponent(pr);
                    // It is detached from the entity before the MonoBehaviour is destroyed, so the
                    // entity does not keep a destroyed component.
                    GameObject.Destroy(pr);
                }

                if (s == CharacterState.Patrolling)
                {
                    character.GetComponent<StageToggle>().IsOn = false;
                    // Clearing the walker target on Patrolling drops any destination set earlier.
                    walker.Target.Value = null;
                }

                if (s == CharacterState.Entering)
                {
                    character.GetComponent<StageToggle>().IsOn = true;
                }

                if (s == CharacterState.Sitting)
                {
                    character.GetComponent<StageToggle>().IsOn = true;
                    animator.SetBool(AnimatorParameters.Sitting, true);
                    animator.SetBool(AnimatorParameters.WaitingForOrder, false);
                    animator.SetBool(AnimatorParameters.WatchingFridge, false);
                    // The nearest seat by squared distance, which orders the same as true distance
                    // without a square root, is claimed by pointing its CustomerTransform at the
                    // first view transform. With no seats, the handler returns early; the later
                    // state checks cannot match Sitting anyway.
                    var target = seats.Entities
                    .Select(e => e.GetComponent<SeatComponent>())
                    .OrderBy(sc => (sc.transform.position - character.transform.position).sqrMagnitude)
                    .FirstOrDefault();
                    if (target == null)
                    {
                        return;
                    }
                    target.CustomerTransform = viewComponent.Transforms[0];
                    
                    // A null portrait anchor leaves the seat's previous anchor in place.
                    if (customer.PortraitCameraAnchor != null)
                    {
                        target.PortraitCameraAnchor = customer.PortraitCameraAnchor;
                    }
                }

                if (s == CharacterState.Ordering)
                {
                    character.GetComponent<StageToggle>().IsOn = true;
                    animator.SetBool(AnimatorParameters.WaitingForOrder, true);
                }

                if (s == CharacterState.Waiting)
                {
                    character.GetComponent<StageToggle>().IsOn = true;
                    animator.SetBool(AnimatorParameters.WaitingForOrder, false);
                    animator.SetBool(AnimatorParameters.Ordered, true);
                }

                if (character.State.Value == CharacterState.Leaving)
                {
                    character.GetComponent<StageToggle>().IsOn = false;
                }
            })
            .AddTo(base.Disposer)
            .AddTo(viewComponent.Disposer);
            #endregion
            
            #region Animation
            customer.transform.OnPointerClickAsObservable()
                .Subscribe(delegate (PointerEventData info)
                {
                    // Taps react only in the states from Sitting through Feeding, which depends on
                    // the enum's declared order.
                    if (character.State.Value >= CharacterState.Sitting && character.State.Value <= CharacterState.Feeding)
                    {
                        animator.SetInteger(AnimatorParameters.RandomReaction, 0);
                    }
                })
                .AddTo(Disposer)
                .AddTo(viewComponent.Disposer);

            // When this customer's animator enters the Stand state, the seat whose
            // CustomerTransform equals this customer's transform is released. ObserveOnMainThread
            // runs that work on Unity's main thread, where scene objects may be touched.
            EventSystem.OnEvent<AnimatorStateEvent>()
            .Where(evt => evt.Animator == animator && evt.State == AnimatorState.Enter && evt.PathHash == CharacterStates.Stand)
            .ObserveOnMainThread()
            .Subscribe(delegate (AnimatorStateEvent _)
            {
                var target = seats.Entities.Select(e => e.GetComponent<SeatComponent>())
                .Where(sc => sc.CustomerTransform == customer.transform)
                .FirstOrDefault();
                if (target != null)
                {
                    target.CustomerTransform = null;
                }
            })
            .AddTo(Disposer)
            .AddTo(viewComponent.Disposer);
            #endregion
        })
        .AddTo(base.Disposer);
    }
}
