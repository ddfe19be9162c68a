/*
 * When a customer's animation raises a "Pay" event, the customer is marked as paid. Coins are then
 * thrown from the customer's coin anchor to the anchor of the seat holding that customer. Each
 * coin is kinematic while its short jump tween runs and returns to physics when it lands. The
 * subscription for each customer is disposed with that customer's view.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System.Linq;
using DG.Tweening;
using System;
using UnityEngine;

public class CustomerPaymentSystem : SystemBehaviour {

	IGroup Customers;
	IGroup Seats;

	const string Pay = "Pay";

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
		base.Initialize (eventSystem, poolManager, groupFactory);
		Customers = CreateGroup(typeof(ViewComponent), typeof(CustomerComponent), typeof(Animator));
		Seats = CreateGroup(typeof(SeatComponent));
	}

	public override void OnEnable() {
		base.OnEnable ();

		Customers.OnAdd().Subscribe (entity => {
			var view = entity.GetComponent<ViewComponent>();
			var animator = entity.GetComponent<Animator>();
			var walkerComponent = entity.GetComponent<WalkerComponent>();
			var customer = entity.GetComponent<CustomerComponent>();
			var characterComponent = entity.GetComponent<CharacterComponent>();
			var collider = entity.GetComponent<CapsuleCollider>();

			// Only Pay events from this customer's own animator are handled.
			EventSystem.OnEvent<AnimationEventProxy>()
				.Where(e => e.Animator == animator && e.AnimationEvent.stringParameter == Pay)
				.ObserveOnMainThread()
				.Subscribe(_ => {
					
				// The integer Range excludes its maximum, so 2 to 9 coins are thrown.
				var coinCount = UnityEngine.Random.Range(2,10);
				// This flag is set before the seat lookup, so it stays true even when no coins are
				// placed.
				customer.HasPaid = true;

				// Null if no seat holds this customer's transform; no coins are placed then.
				var seat = Seats.Entities.Select(e=>e.GetComponent<SeatComponent>()).Where(sc=>sc.CustomerTransform == customer.transform).FirstOrDefault();
				if (seat == null) return;
				
				for (int i = 0;i<coinCount;i++) {
					var coin = PrefabFactory.Instantiate(customer.CoinPrefab, null, true);

					// The same random offset, up to ±0.05 on x and z, is applied to both the start
					// and the destination, so the coins keep their spread as they land.
					var range = new Vector3 (UnityEngine.Random.Range (-0.05f, 0.05f), 0, UnityEngine.Random.Range (-0.05f, 0.05f));
					
					coin.transform.position = customer.CoinAnchor.position + range;
					
					var coinRigidbody = coin.transform.GetComponent<Rigidbody>();
					// Kinematic mode stops physics from fighting the tween while the coin moves.
					coinRigidbody.isKinematic = true;

					var destination = seat.CoinAnchor.position;
					
					destination += range;
					// The destination height is the midpoint of the two heights. For example, a
					// start at y 1.0 and a seat anchor at y 0.6 give 0.8.
					destination.y = (coin.transform.position.y + destination.y) * 0.5f;

					// A jump power of 0 makes this a straight 0.2-second move. Physics then lets
					// the coin fall the rest of the way.
					coin.transform.DOJump(destination,0,1,0.2f).OnComplete(()=>{
						coinRigidbody.isKinematic = false;
					});
				}
			}).AddTo(view.Disposer);

		}).AddTo(Disposer);
	}
}
