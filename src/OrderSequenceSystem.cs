/*
 * Keeps seated customers in arrival order and points the single food order at whoever is first in
 * line. Nothing is wired until the first FoodOrderComponent entity appears, since every later step
 * reads or writes FoodOrder. Once customer states have been quiet for 0.2 s, a ReadyToOrderEvent
 * is published if everyone queued is sitting. Finishing a dish removes the current customer,
 * reports whether anyone remains, and ends the meal when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;
using AlphaECS;
using ModestTree;

public class OrderSequenceSystem : SystemBehaviour
{
	[Inject] private SeatedCustomers SeatedCustomers;

	private IObservable<CharacterState> CharacterStateStream;
	private IGroup FoodOrders;
	
	/// <summary>
	/// Customers in seating order; the first entry is the customer the order is for.
	/// </summary>
	private ReactiveCollection<IEntity> CustomerQueue = new ReactiveCollection<IEntity>();
	private FoodOrderComponent FoodOrder;
	
	private TimeSpan ThrottleTime = TimeSpan.FromSeconds(0.2f);

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		FoodOrders = CreateGroup(typeof(FoodOrderComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		FoodOrders.OnAdd()
		          .First()
		          .Subscribe(entity =>
		                     {
			                     FoodOrder = entity.GetComponent<FoodOrderComponent>();
			                     DependenciesLoaded();
		                     })
		          .AddTo(Disposer);
	}

	private void DependenciesLoaded()
	{
		// Every added customer contributes its whole state stream, so a change from any queued
		// customer reaches the check below.
		CharacterStateStream = CustomerQueue
			.ObserveAdd()
			.SelectMany(e => e.Value.GetComponent<CharacterComponent>().State);
		
		// Throttling means a burst of state changes leads to a single check against current
		// values.
		CharacterStateStream
			.Throttle(ThrottleTime)
			.Subscribe(state =>
			       {
				       if (CustomerQueue.IsEmpty())
				       {
					       return;
				       }

				       if (CustomerQueue.All(e => e.GetComponent<CharacterComponent>().State.Value == CharacterState.Sitting))
				       {
					       EventSystem.Publish(new ReadyToOrderEvent());
				       }
			       })
			.AddTo(Disposer);
		
		// StartWith handles customers queued before this subscription. An empty queue leaves
		// FoodOrder.Customer unchanged.
		CustomerQueue.ObserveCountChanged()
			.StartWith(CustomerQueue.Count)
		       .Where(count => count > 0)
		       .Subscribe(count =>
		                  {
			                  var customer = CustomerQueue.FirstOrDefault();

			                  if (FoodOrder.Customer.Value != customer)
			                  {
				                  FoodOrder.Customer.Value = customer;
			                  }
		                  })
		       .AddTo(Disposer);

		SeatedCustomers.OnAdd().Subscribe(entity =>
		                                  {
			                                  // Duplicate adds are ignored, so each customer is
			                                  // queued once.
			                                  if(CustomerQueue.Contains(entity)) { return;}

			                                  CustomerQueue.Add(entity);
		                                  })
		               .AddTo(Disposer);

		SeatedCustomers.OnPreRemove().Subscribe(entity =>
		                                        {
			                                        TryRemoveCustomer(entity);
		                                        })
		               .AddTo(Disposer);

		EventSystem.OnEvent<FinishedEatingDishEvent>()
		           .Subscribe(evt =>
		                      {
			                      // Removing the front customer moves the next one up, and the
			                      // count-change subscription then assigns that customer to
			                      // FoodOrder.
			                      TryRemoveCustomer(FoodOrder.Customer.Value);
			                      
			                      // The flag tells listeners whether another customer is still
			                      // waiting.
			                      EventSystem.Publish(new FinishedFeedingCycleEvent(!CustomerQueue.IsEmpty()));
			                      
			                      if (CustomerQueue.IsEmpty())
			                      {
				                      EventSystem.Publish(new FinishedEatingMealEvent());
			                      }
		                      })
		           .AddTo(Disposer);
	}

	private void TryRemoveCustomer(IEntity entity)
	{
		if (CustomerQueue.Contains(entity))
		{
			CustomerQueue.Remove(entity);
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		
		CustomerQueue.Clear();
	}
}
