/*
 * Spawns hidden decoration objects under each decoration group and lets the player place one by
 * dragging a matching tray item onto a seat, and clears placed decorations when the camera settles
 * on cleaning. Spawning begins on the first of three start signals; each spawned object then
 * listens for tray items with its prefab. A drop is accepted only if the pointer is high enough on
 * screen, the chosen half has a seated customer, the side matches the decoration's point and the
 * player has enough coins. The seat fields and each group's ReleasedObject are the shared state:
 * at most one object per group is placed at a time.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using Zenject;

public class PlaceDecorationSystem : SystemBehaviour
{
	[Inject] StreamSystem StreamSystem { get; set; }
	[Inject] StageNavigationEntities StageNavigationEntities { get; set; }

	/// <summary>
	/// Filled as seat entities are added: index 0 becomes the left seat and any other index the
	/// right. A drop on either half of the screen checks its seat here.
	/// </summary>
	SeatComponent LeftSeat;
	SeatComponent RightSeat;

	IGroup DecorationItemEntities;
	IGroup DecorationGroupEntities;
	IGroup DecorationObjectEntities;
	IGroup SeatsEntities;
	IGroup CoinEntities;

	/// <summary>
	/// Holds the group-spawning subscription. It is cleared before that subscription is made, and
	/// the subscription is also added to Disposer so it ends with the system.
	/// </summary>
	CompositeDisposable ItemDisposer = new CompositeDisposable();

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		DecorationItemEntities = CreateGroup(typeof(DecorationItemComponent), typeof(DragComponent));
		DecorationGroupEntities = CreateGroup(typeof(DecorationGroupComponent));
		DecorationObjectEntities = CreateGroup(typeof(DecorationObjectComponent));
		SeatsEntities = CreateGroup(typeof(SeatComponent));
		CoinEntities = CreateGroup(typeof(CoinComponent), typeof(PlayerDataComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		StreamSystem.CameraStream.Subscribe(cc =>
		{
			// Acts only once the camera has settled on the cleaning target. Any other target, or a
			// camera that is still moving, leaves decorations untouched.
			if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle) return;
			foreach (var d in DecorationObjectEntities.Entities.Select(e => e.GetComponent<DecorationObjectComponent>()))
			{
				// Objects in Default or NormalHint are already reset. Every other state is
				// dismissed, returned to NormalHint, unlinked from its group's released slot and
				// hidden, so it can be placed again.
				if (d.State.Value != DecorationState.Default && d.State.Value != DecorationState.NormalHint)
				{
					EventSystem.Publish(new DismissDecorationEvent(d));
					d.State.Value = DecorationState.NormalHint;
					d.Group.ReleasedObject.Value = null;
					d.gameObject.SetActive(false);
				}
			}
		}).AddTo(Disposer);

		// Item spawning starts on the first of three signals: the next frame if the first-meal
		// preference is already above zero, or the first non-null completed or restarted recipe
		// event. FirstOrDefault makes this run once per enable.
		Observable.Merge(
			Observable.Merge(
					Observable.NextFrame()
					.Where(_ => PlayerPrefs.HasKey(DecorationParameters.IsFirstEatingMeal) && PlayerPrefs.GetInt(DecorationParameters.IsFirstEatingMeal) > 0)
					.Select(_ => true),
					StreamSystem.RecipeCompletedAndFaded
					.Where(e => e != null)
					.Select(_ => true)),
				StreamSystem.RecipeRestartedAndFaded
				.Where(e => e != null)
				.Select(_ => true))
			.FirstOrDefault()
			.Subscribe(_ =>
			{
				ItemDisposer.Clear();

				DecorationGroupEntities
					.OnAdd()
					.Select(entity => entity.GetComponent<DecorationGroupComponent>())
					.Where(dg => dg.ItemPrefabs != null && dg.ItemPrefabs.Length > 0)
					.Subscribe(dg =>
						{
							foreach (var ip in dg.ItemPrefabs)
							{
								if (ip != null)
								{
									// A child named like the prefab means this item was already
									// spawned. Instances are renamed to the prefab name below, so
									// this check matches when the same group is added again.
									var exist = false;
									for (var i = 0; i < dg.transform.childCount; i++)
									{
										if (dg.transform.GetChild(i).name == ip.name)
										{
											exist = true;
											break;
										}
									}

									if (exist) continue;

									var itemInstance = PrefabFactory.Instantiate(ip, dg.transform, true);
									var decorationObject = itemInstance.GetComponent<DecorationObjectComponent>();
									// A prefab without a decoration object component can't be
									// placed, so its instance is destroyed and skipped.
									if (decorationObject == null)
									{
										UnityEngine.Object.Destroy(itemInstance);
										continue;
									}

									decorationObject.Group = dg;
									decorationObject.Type = dg.Type;
									decorationObject.Point = dg.Point;
									decorationObject.State.Value = DecorationState.NormalHint;
									decorationObject.ItemPrefab.Value = ip;
									itemInstance.transform.localScale *= DecorationParameters.Scale;
									itemInstance.name = ip.name;
									// Spawned objects start hidden in NormalHint and appear only
									// once dropped on a valid seat.
									itemInstance.SetActive(false);
								}
							}
						}
					)
					.AddTo(Disposer)
					.AddTo(ItemDisposer);
			})
			.AddTo(Disposer);

		SeatsEntities
			.OnAdd()
			.Subscribe(entity =>
			{
				var seat = entity.GetComponent<SeatComponent>();
				if (seat.Index == 0) LeftSeat = seat;
				else RightSeat = seat;
			})
			.AddTo(Disposer);

		// CombineLatest runs the selector each time a coin entity or a decoration object entity is
		// added, pairing it with the latest of the other. The selector wires up drag handling and
		// returns true only because a result is required; the empty Subscribe keeps the chain
		// running.
		CoinEntities.OnAdd()
			.CombineLatest(DecorationObjectEntities.OnAdd(), (coinEntity, entity) =>
			{
				var coinComponent = coinEntity.GetComponent<CoinComponent>();
				var decorationObjectComponent = entity.GetComponent<DecorationObjectComponent>();
				decorationObjectComponent
				.ItemPrefab.DistinctUntilChanged()
				.Where(itemPrefab => itemPrefab != null)
				.Subscribe(itemPrefab =>
					{
						// Each tray item added while this object waits in NormalHint, and whose
						// prefab matches, becomes a drag source for this object. Its price is
						// copied so the coin check below can use it.
						DecorationItemEntities.OnAdd()
							.Where(e =>
								decorationObjectComponent.State.Value == DecorationState.NormalHint &&
								e.GetComponent<DecorationItemComponent>().ItemPrefab == itemPrefab
							)
							.Subscribe(e =>
							{
								var drag = e.GetComponent<DragComponent>();
								decorationObjectComponent.Price = e.GetComponent<DecorationItemComponent>().Price;
                                // Last pointer position from any drag or pointer-up event. It is
                                // read when the drag target turns null, to decide where the item
                                // was dropped.
                                var pos = Vector2.zero;
								drag.OnBeginDragAsObservable()
									.Merge(drag.OnDragAsObservable())
									.Merge(drag.OnEndDragAsObservable())
									.Merge(drag.OnPointerUpAsObservable())
									.Subscribe(input =>
                                    {
                                        pos = input.position;
                                    })
									.AddTo(Disposer)
									.AddTo(decorationObjectComponent.Disposer)
									.AddTo(drag.Disposer);

								drag
								.Target
								.DistinctUntilChanged()
								.Where(_ => decorationObjectComponent != decorationObjectComponent.Group.ReleasedObject.Value)
								.Skip(1)
								.Subscribe(t =>
								{
									// A null target is treated as a drop; a non-null target does
									// nothing.
									if (t == null)
									{
                                        // Drops below 168 pixels in screen y are rejected; for
                                        // example, a release at y = 100 places nothing.
                                        if (pos.y < 168f)
										{
											return;
										}

										// The screen half picks the seat. With Screen.width 1080,
										// x = 400 is left (below 540) and x = 700 is right.
										var isLeft = pos.x < 0.5f * Screen.width;

										if (isLeft)
										{
											if (LeftSeat == null || LeftSeat.CustomerTransform == null) return;
										}
										else
										{
											if (RightSeat == null || RightSeat.CustomerTransform == null) return;
										}

										// Left- or Right-bound decorations must be dropped on
										// their own half. Any other point fits either side.
										if (decorationObjectComponent.Point == DecorationPoint.Right)
										{
											if (isLeft) return;
										}
										else if (decorationObjectComponent.Point == DecorationPoint.Left)
										{
											if (!isLeft) return;
										}

                                        // A price of 50 with 30 coins stops here and nothing is
                                        // placed. Only the check is made; no coins are deducted in
                                        // this method.
                                        if (decorationObjectComponent.Price > coinComponent.Amount.Value)
										{
											return;
										}

										decorationObjectComponent.gameObject.SetActive(true);
										// Only one object per group stays released: the previous
										// one is reset to NormalHint and hidden before this one
										// takes its place.
										if (decorationObjectComponent.Group.ReleasedObject.Value != null)
										{
											decorationObjectComponent.Group.ReleasedObject.Value.State.Value = DecorationState.NormalHint;
											decorationObjectComponent.Group.ReleasedObject.Value.gameObject.SetActive(false);
										}
										decorationObjectComponent.Group.ReleasedObject.Value = decorationObjectComponent;
										decorationObjectComponent.State.Value = DecorationState.Released;
									}
								})
								.AddTo(Disposer)
								.AddTo(decorationObjectComponent.Disposer)
								.AddTo(drag.Disposer);
							})
							.AddTo(Disposer)
							.AddTo(decorationObjectComponent.Disposer);
					})
					.AddTo(Disposer)
					.AddTo(decorationObjectComponent.Disposer);
				return true;
			})
			.Subscribe()
			.AddTo(Disposer);
	}
}
