/*
 * Runs a bucket that takes plates and holds a sponge, wiring each bucket entity as it joins the
 * group. Plates added to its Plates collection are parked in a free container and cleaned.
 * IsActive moves the bucket between its anchors and decides whether the sponge jumps out to a
 * dirty tablecloth. A pointer release on the sponge, once nothing is dirty, sends it back and
 * hides the bucket.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class BucketSystem : SystemBehaviour
{
	private IGroup buckets;

	[Inject]
	public StageToggleEntities StageToggleEntities { get; set; }
	
	[Inject]
	private DirtyTablecloths DirtyTablecloths { get; set; }

	[Inject]
	private DirtyPlates DirtyPlates { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		buckets = CreateGroup(new[]
		{
			typeof(BucketComponent),
			typeof(MovableComponent),
			typeof(ViewComponent)
		});
	}

	public override void OnEnable()
	{
		base.OnEnable();

		var bucketDisableDelay = StaticVariables.TS_0_25;
		var bucketEnableDelay = StaticVariables.TS_0_5;

		this.buckets.OnAdd()
			.Subscribe(entity =>
			{
				var view = entity.GetComponent<ViewComponent>();
				var bucket = entity.GetComponent<BucketComponent>();
				var movable = entity.GetComponent<MovableComponent>();

				// Shared by this bucket's sponge handlers: recorded just before the outbound jump
				// and used as the return point, so it stays zero until that first jump.
				var originalSpongePosition = Vector3.zero;

				bucket.Plates.ObserveAdd()
					.Subscribe(e =>
					{
						// A container is free when every child is inactive or it has none, so
						// slots whose plate was hidden are reused; the first free one in
						// PlateContainers order is taken.
						var targetPosition = bucket.PlateContainers
							.Where(
								t => 
								{
									bool isAvailable = true;
									if (t.childCount != 0)
									{
										for (int i = 0; i < t.childCount; i++)
										{
											if (t.GetChild(i).gameObject.activeSelf)
											{
												isAvailable = false;
												break;
											}
										}
									}
									return isAvailable;
								}
							).FirstOrDefault();
						
						// With every container occupied the plate stays in Plates but is neither
						// moved nor cleaned.
						if (targetPosition == null)
						{
							return;
						}

						// The collider stays off while the plate sits in the bucket and comes back
						// only when the plate is reactivated below.
						e.Value.GetComponentInChildren<BoxCollider>().enabled = false;
						e.Value.SetParent(targetPosition);

						if (bucket.IsActive.Value)
						{
							e.Value.DOLocalMove(Vector3.zero, .5f);
							e.Value.DOLocalRotate(Vector3.zero, .5f);
						}
						else
						{
							e.Value.localPosition = Vector3.zero;
							e.Value.localEulerAngles = Vector3.zero;
						}
						
						e.Value.GetComponent<DirtComponent>().IsDirty.Value = false;
						
						if (this.DirtyPlates.Entities.Count <= 0)
						{	
							Observable
							.Timer(bucketDisableDelay)
							.Subscribe(_ =>
							{
								bucket.IsActive.Value = false;
							})
							.AddTo(this.Disposer)
							.AddTo(view.Disposer);
						}

						// Skip(1) drops the state read at subscription, so only a later change
						// counts; when the plate becomes active again it leaves Plates with its
						// collider restored, after which TakeWhile ends the watch.
						e.Value.ObserveEveryValueChanged(t => t.gameObject.activeSelf)
							.TakeWhile(_ => bucket.Plates.Contains(e.Value))
							.Skip(1)
							.Subscribe(b =>
							{
								if (b)
								{
									e.Value.GetComponentInChildren<BoxCollider>().enabled = true;
									bucket.Plates.Remove(e.Value);
								}
							})
							.AddTo(this.Disposer)
							.AddTo(view.Disposer);
					})
					.AddTo(this.Disposer)
					.AddTo(view.Disposer);

				float spongeTweenTime = 0.25f;
				float spongeJumpToTableDelay = 0.2f;
				float spongeJumpToBucketDelay = 0.25f;
				float spongeJumpPower = 0.3f;
				int numberOfJumps = 1;

				bucket.Sponge
					.OnPointerUpAsObservable()
					.Where(_ => bucket.Sponge.IsActive)
					.Subscribe(p =>
					{
						// Acts only when no dirty plates or tablecloths remain; clearing the
						// sponge's IsActive makes the Where above ignore further releases until
						// the next outbound trip.
						if (this.DirtyPlates.Entities.Count <= 0 && this.DirtyTablecloths.Entities.Count <= 0)
						{
							bucket.Sponge.IsActive = false;

							Observable
								.Timer(System.TimeSpan.FromSeconds(spongeJumpToBucketDelay))
								.Subscribe(_ =>
								{
									bucket.Sponge.transform
										.DOJump(originalSpongePosition, spongeJumpPower, numberOfJumps, spongeTweenTime)
										.OnComplete(() => 
										{
											bucket.Sponge.transform.position = originalSpongePosition;
											
											Observable
												.Timer(bucketDisableDelay)
												.Subscribe(_2 =>
												{
													bucket.IsActive.Value = false;
												})
												.AddTo(this.Disposer)
												.AddTo(view.Disposer);
										});
								})
								.AddTo(this.Disposer)
								.AddTo(view.Disposer);
						}
					})
					.AddTo(this.Disposer)
					.AddTo(view.Disposer);

				bucket.IsActive
					.Skip(1)
					.Subscribe(isActive =>
					{
						if (isActive)
						{
							movable.MovableTarget.Value = bucket.ActiveAnchor;

							// The sponge serves tablecloths only: it appears when plates are done
							// but a tablecloth is still dirty, and is hidden otherwise.
							if (this.DirtyPlates.Entities.Count <= 0 && this.DirtyTablecloths.Entities.Count > 0)
							{
								bucket.Sponge.gameObject.SetActive(true);
								bucket.Sponge.IsActive = true;
								BoxCollider spongeCollider = bucket.Sponge.GetComponent<BoxCollider>();
								spongeCollider.enabled = false;

								var tableclothComponent = this.DirtyTablecloths.Entities
									.Select(e => e.GetComponent<TableclothComponent>()).FirstOrDefault();

								var jumpTarget = tableclothComponent.transform.position;

								// Waits for the anchor's sequence duration plus the table delay;
								// for a duration of 0.5 the jump starts 0.7 seconds after
								// activation.
								Observable
									.Timer(System.TimeSpan.FromSeconds(movable.MovableTarget.Value.SequenceOptions.Duration + spongeJumpToTableDelay))
									.Subscribe(_ =>
									{
										// Recorded at jump time, after the bucket has moved, so
										// the return jump lands where the sponge rested in the
										// bucket.
										originalSpongePosition = bucket.Sponge.transform.position;

										bucket.Sponge.transform
											.DOJump(jumpTarget, spongeJumpPower, numberOfJumps, spongeTweenTime)
											.OnComplete(() =>
											{
												spongeCollider.enabled = true;
											});
									})
									.AddTo(this.Disposer)
									.AddTo(view.Disposer);
							}
							else
							{
								bucket.Sponge.gameObject.SetActive(false);
							}
						}
						else
						{
							movable.MovableTarget.Value = bucket.OriginAnchor;

							Observable
								.Timer(bucketEnableDelay)
								.Subscribe(_ =>
								{
									// After the enable delay every parked child is hidden and
									// marked clean, which frees its container for the search
									// above; the bucket then comes back only if tablecloths alone
									// remain dirty.
									bucket.PlateContainers
										.Where(t => t.childCount > 0)
										.ForEachRun(t =>
										{
											for (var i = 0; i < t.childCount; i++)
											{
												var transform = t.GetChild(i);
												transform.gameObject.SetActive(false);

												var dirtComponent = transform.GetComponent<DirtComponent>();
												if (dirtComponent != null)
												{
													dirtComponent.IsDirty.Value = false;
												}
											}
										});

									if (this.DirtyPlates.Entities.Count <= 0 && this.DirtyTablecloths.Entities.Count > 0)
									{
										bucket.IsActive.Value = true;
									}
									else
									{
										bucket.IsActive.Value = false;
									}
								})
								.AddTo(this.Disposer)
								.AddTo(view.Disposer);
						}
					})
					.AddTo(this.Disposer)
					.AddTo(view.Disposer);
			})
			.AddTo(this.Disposer);
	}
}
