/*
 * Keeps a pool of inactive rice instances per rice prefab and lets the player drag one from an
 * add-rice entity onto the wok, then dents the rice mesh while sauce is added. Pool and
 * CheckedOutRices are shared by every handler: a drag takes an instance out, and disabling or
 * destroying it puts it or a fresh copy back. When a recipe starts, the per-recipe handlers in
 * RiceDisposer are reset and each matching add-rice prefab gets a pool entry; non-wok recipes and
 * an idle camera on the cleaning target destroy the pool instead. Drag and drop wiring is nested
 * plate, then wok, then add-rice entity, so it only exists once all three have been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class WokRiceSystem : SystemBehaviour
{
	[Inject]
	StreamSystem StreamSystem { get; set; }
	[Inject]
	public StageToggleEntities StageToggleEntities { get; set; }
	[Inject]
	public StageNavigationEntities StageNavigationEntities { get; set; }

	IGroup WokEntities;
	IGroup RiceEntities;
	IGroup PlateEntities;
	IGroup AddRiceEntities;
    IGroup WokCurryEntities;

	/// <summary>
	/// Stage toggle turned on after every accepted drop onto the wok.
	/// </summary>
	const string RicePlateMoveToOrigin = "RicePlate/MoveToOrigin";
    /// <summary>
    /// Prefab to instances waiting to be dragged; instances are parented under this system and
    /// inactive, and an entry may still hold destroyed objects, which the drag handler skips and
    /// prunes.
    /// </summary>
    readonly Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Per-recipe handlers that return instances on disable or replace them on destroy; cleared
    /// before the pool is destroyed so destruction does not refill it.
    /// </summary>
    readonly CompositeDisposable RiceDisposer = new CompositeDisposable();
    /// <summary>
    /// Instances taken out of the pool, keyed by instance, with the prefab they came from.
    /// </summary>
    readonly Dictionary<GameObject, GameObject> CheckedOutRices = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// Scratch reference that TryGetValue points at the pool list itself, so removals through it
    /// edit the pool directly.
    /// </summary>
    List<GameObject> SelectedRices = new List<GameObject>();
    /// <summary>
    /// Destroyed entries found ahead of the first live instance, removed after the search and then
    /// emptied.
    /// </summary>
    List<GameObject> RemoveRices = new List<GameObject>();
    /// <summary>
    /// Local offset of a dropped rice inside the wok.
    /// </summary>
    Vector3 RicePosition = new Vector3(0f, 0.1f, 0f);

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		WokEntities = CreateGroup(typeof(WokComponent));
		// Rice entities need a MeshFilter because the sauce handler rewrites its vertices.
		RiceEntities = CreateGroup(typeof(DeformableSauceComponent), typeof(RiceComponent), typeof(MeshFilter));
		PlateEntities = CreateGroup(typeof(PlateComponent));
		AddRiceEntities = CreateGroup(typeof(InteractableComponent), typeof(AddRiceComponent), typeof(DragComponent), typeof(UnlockableComponent));
        WokCurryEntities = CreateGroup(typeof(SauceMushComponent), typeof(Animator));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		this.StreamSystem.CameraStream
			.Subscribe(cc =>
			{
				// Acts only when the camera is idle on the cleaning target; RiceDisposer is
				// cleared first so the destroy handlers do not instantiate replacements while the
				// pool is torn down.
				if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle) return;

                RiceDisposer.Clear();
				StartCoroutine(Pool.Values.ToList().Destroy());
		        // The pool is emptied at once while the destroy coroutine runs over the copied
		        // lists.
		        Pool.Clear();
			}).AddTo(Disposer);

		this.StreamSystem.RecipeStartedAndFaded
			.Where(e => e != null)
			.Subscribe(e =>
			{
                var recipeTag = e.GetComponent<RecipeTagComponent>();

                // Ends the previous recipe's add-rice subscription and rice return handlers before
                // new ones are made.
                RiceDisposer.Clear();

				AddRiceEntities
					.OnAdd()
					.Where(entity => 
					{
						// Add-rice entities without a recipe tag serve every recipe; tagged ones
						// only serve the recipe that just started.
						return !entity.HasComponent<RecipeTagComponent>() || 
							(entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName);
					})
					.Subscribe(entity =>
				    {
						var interactable = entity.GetComponent<InteractableComponent>();
						var addRice = entity.GetComponent<AddRiceComponent>();
                        if (addRice.RicePrefab == null) return;

						// First time a prefab is seen, its entry starts with one inactive
						// instance.
						if (!Pool.ContainsKey(addRice.RicePrefab))
                        {
							var list = Pool.ContainsKey(addRice.RicePrefab) ? Pool[addRice.RicePrefab] : new List<GameObject>();
							var rice = PrefabFactory.Instantiate(addRice.RicePrefab, transform, true);
							rice.SetActive(false);
							list.Add(rice);
							Pool.Add(addRice.RicePrefab, list);
						}
						else
                        {
							// Prefab already pooled: every instance still checked out from it is
							// deactivated and put back; ToList takes a snapshot because entries
							// are removed during the loop.
							foreach (var pair in CheckedOutRices.Where(p => p.Value == addRice.RicePrefab).ToList())
                            {
								// An instance whose return handler is still live goes back through
								// that handler; otherwise it is returned here.
								if (pair.Key != null) pair.Key.SetActive(false);
								// Deactivation can fire the instance's return handler, which
								// removes the entry first; Remove then returns false, so the
								// instance is not added twice.
								if (CheckedOutRices.Remove(pair.Key) && pair.Key != null) Pool[addRice.RicePrefab].Add(pair.Key);
							}
							// Pooled instances are all hidden again; destroyed ones are skipped.
							foreach (var rice in Pool[addRice.RicePrefab])
                            {
								if (rice == null) continue;
								rice.SetActive(false);
							}
						}
					}).AddTo(Disposer)
				    .AddTo(RiceDisposer);

                // Non-wok recipes have no rice, so the pool is destroyed and emptied right after
                // the subscription is set up.
                if (recipeTag.RecipeName != RecipeType.Wok)
                {
                    StartCoroutine(Pool.Values.ToList().Destroy());
    				Pool.Clear();
                }
			}).AddTo(Disposer);

		// Only plates whose GameObject name starts with "Plate" drive rice dragging.
		PlateEntities
			.OnAdd()
			.Select(entity => entity.GetComponent<PlateComponent>())
			.Where(plateComponent => plateComponent.name.StartsWith("Plate"))
			.Subscribe(plateComponent =>
			{
				// Dragged rice ignores collisions with this absorb's items and its interaction
				// area.
				var absorb = plateComponent.GetComponentInChildren<AbsorbComponent>();

				WokEntities
	        		.OnAdd()
	        		.Subscribe(wokEntity =>
	        		{
						var wok = wokEntity.GetComponent<WokComponent>();

						AddRiceEntities
							.OnAdd()
							.Subscribe(riceEntity =>
							{
                                var interactable = riceEntity.GetComponent<InteractableComponent>();
								var unlockable = riceEntity.GetComponent<UnlockableComponent>();
								var addRice = riceEntity.GetComponent<AddRiceComponent>();
								var drag = riceEntity.GetComponent<DragComponent>();
                                // Holds the drop handler of the current drag; cleared when the
                                // interactable is disabled so a pending drop is abandoned.
                                var disposer = new CompositeDisposable();

								wok.State
									.DistinctUntilChanged()
									.Where(state => state == WokState.AddedRice)
									.Subscribe(_ => {
										// Once the wok holds rice, any drag in progress is stopped
										// and the release flag reset.
										drag.Release = false;
    									drag.Dragging.Value = false;
									}).AddTo(Disposer)
	        						.AddTo(wok.Disposer)
									.AddTo(drag.Disposer);

								interactable
									.OnEnableAsObservable()
									.Subscribe(_ => {
										// Interaction comes back on re-enable only when the entity
										// is unlocked.
										if (unlockable.IsUnlocked.Value) interactable.IsInteractable.Value = true;
									}).AddTo(Disposer)
									.AddTo(interactable.Disposer)
									.AddTo(unlockable.Disposer);

								interactable
									.OnDisableAsObservable()
									.Subscribe(_ => {
										interactable.IsInteractable.Value = false;
										disposer.Clear();
									}).AddTo(Disposer)
									.AddTo(interactable.Disposer);

								// Starts on a drag beginning (false to true) for an entity that
								// has a prefab.
								drag.Dragging
									.DistinctUntilChanged()
									.Where(b => b && addRice.RicePrefab != null)
									.Subscribe(unused => {
                                        var rice = (GameObject)null;
                                        // With no pool entry for the prefab nothing is taken out.
                                        if (Pool.TryGetValue(addRice.RicePrefab, out SelectedRices))
                                        {
                                            // Takes the first live instance; nulls before it are
                                            // collected. Example: [null, null, A, B] gives A and
                                            // leaves [A, B], and the removal below leaves [B].
                                            foreach (var r in SelectedRices)
                                            {
                                                if (r != null)
                                                {
                                                    rice = r;
                                                    break;
                                                }
                                                RemoveRices.Add(r);
                                            }
                                            foreach (var removeRice in RemoveRices)
                                            {
                                                SelectedRices.Remove(removeRice);
                                            }
                                            RemoveRices.Clear();

                                            if (rice != null)
                                            {
                                                // The instance starts at the touch object's pose.
                                                rice.transform.position = drag.TouchObject.transform.position;
                                                rice.transform.rotation = drag.TouchObject.transform.rotation;

                                                var collider = rice.GetComponent<BoxCollider>();
                                                var ricePrefab = addRice.RicePrefab;
                            					foreach (var item in absorb.Items)
                            					{
                            						var itemCollider = item.GetComponentInChildren<Collider>();
                            						Physics.IgnoreCollision(collider, itemCollider);
                            					}

                                                Physics.IgnoreCollision(collider, absorb.InteractionArea.Value.GetComponentInChildren<Collider>());

                                                // The drag now moves this rice.
                                                drag.Target.Value = rice;

                                                rice.SetActive(true);
                                                SelectedRices.Remove(rice);
                                                // Records which prefab the instance came from so
                                                // recipe resets can return it; the same list is
                                                // written back.
                                                CheckedOutRices[rice] = ricePrefab;
                                                Pool[ricePrefab] = SelectedRices;

                                                // On its first disable the instance leaves the
                                                // checked-out map and goes back into its prefab's
                                                // pool list.
                                                rice
                    								.OnDisableAsObservable()
                    								.FirstOrDefault()
                    								.Subscribe(_ =>
                                                    {
                    									CheckedOutRices.Remove(rice);
                    									Pool[ricePrefab].Add(rice);
                    								})
                    								.AddTo(Disposer)
                    								.AddTo(RiceDisposer);

                    							// Waits for the first time the drag target becomes
                    							// null; it goes on only if drag.Release is set at
                    							// that moment, otherwise it ends without acting.
                    							drag.Target
                    								.DistinctUntilChanged()
                    								.Where(t => t == null)
                    								.FirstOrDefault()
                    								.Where(_ => drag.Release)
                    								.Subscribe(_ => {
                                                        interactable.IsInteractable.Value = false;

                    									// A wok that already holds rice rejects the drop;
                    									// hiding the instance sends it back to the pool
                    									// through its disable handler.
                    									if (wok.State.Value == WokState.AddedRice)
                    									{
                    										rice.SetActive(false);
                    										return;
                    									}

                    									// Accepted drop: rice is parented into the wok,
                    									// recorded as its rice, and the state change also
                    									// fires the drag-stop handler above.
                    									if (rice != null)
                    									{
                    										rice.transform.SetParent(wok.transform);
                    										rice.transform.localPosition = RicePosition;
                    										wok.Rice = rice.GetComponent<RiceComponent>();

                    										wok.State.Value = WokState.AddedRice;
                                                        }
                                                        
                                                        // Runs for every released drop that reaches here,
                                                        // moving the rice plate back through the stage
                                                        // toggle.
                                                        StageToggleEntities
                                                            .GetStageToggleAsync(RicePlateMoveToOrigin, true)
                                                            .FirstOrDefault()
                    										.Subscribe(toggle => toggle.IsOn = true)
                    										.AddTo(Disposer)
                    										.AddTo(plateComponent.Disposer)
                    										.AddTo(wok.Disposer)
                    										.AddTo(drag.Disposer);
                    								}).AddTo(Disposer)
                    								.AddTo(plateComponent.Disposer)
                    								.AddTo(wok.Disposer)
                    								.AddTo(drag.Disposer)
                                                    .AddTo(disposer);

                                                // A destroyed instance is replaced by a new inactive
                                                // one of the same prefab, except during application
                                                // quit.
                                                rice
                                                    .OnDestroyAsObservable()
                                                    .Subscribe(_ => {
                                                        if (EcsApplication.IsQuitting) return;
                                                        var r = PrefabFactory.Instantiate(ricePrefab, transform, true);
                                                        r.SetActive(false);
                                                        Pool[ricePrefab].Add(r);
                                                    })
                                                    .AddTo(Disposer)
                                                    .AddTo(RiceDisposer);

                                                // Published once per instance taken out.
                                                EventSystem.Publish(new RiceAddRecord(rice));
                                            }
                                        }
                                    }).AddTo(Disposer)
                                        .AddTo(plateComponent.Disposer)
    									.AddTo(wok.Disposer)
									    .AddTo(drag.Disposer);
							    }).AddTo(Disposer)
        				        .AddTo(plateComponent.Disposer)
    							.AddTo(wok.Disposer);
						
						// Each rice entity added for this wok listens for sauce mush entities.
						RiceEntities
							.OnAdd()
							.Subscribe(riceEntity =>
							{
								var riceComponent = riceEntity.GetComponent<RiceComponent>();
								var deformableSauce = riceEntity.GetComponent<DeformableSauceComponent>();
								var mesh = riceEntity.GetComponent<MeshFilter>().mesh;

								Vector3 red;
								Vector3[] origins;

                                WokCurryEntities
									.OnAdd()
									.Subscribe(wokCurryEntity => {
										var mushComponent = wokCurryEntity.GetComponent<SauceMushComponent>();

										// Selection changes count only while the mush is active,
										// and disabling the mush counts as selected; both are
										// ignored unless condiments were added and this rice is
										// the wok's rice.
										Observable.Merge(
										          	mushComponent
                                                        .IsSelected
										          		.DistinctUntilChanged()
										          		.Where(_ => mushComponent.gameObject.activeInHierarchy), mushComponent.OnDisableAsObservable().Select(_ => true))
										          	.Where(_ => wok.State.Value == WokState.AddedCondiments && riceComponent == wok.Rice)
										          	.Subscribe(b => {
														// Plate position in the rice's local space is the
														// split point for the four quadrants.
														red = riceComponent.transform.InverseTransformPoint(plateComponent.transform.position);
														origins = mesh.vertices;

														for (int i = origins.Length - 1; i >= 0; --i)
														{
															var vertex = origins[i];
															var diff = red - vertex;

															// Identity picks a quadrant on x and z with 0.001
															// tolerance; for 0 a vertex qualifies when its x and
															// z are at most the split point's plus 0.001.
															if ((mushComponent.Identity == 0 && diff.x >= -0.001f && 
                                                                 diff.z >= -0.001f) ||
														        (mushComponent.Identity == 1 && diff.x <= 0.001f && 
                                                                 diff.z >= -0.001f) ||
														        (mushComponent.Identity == 2 && diff.x >= -0.001f && 
                                                                 diff.z <= 0.001f) ||
														        (mushComponent.Identity == 3 && diff.x <= 0.001f && 
                                                                 diff.z <= 0.001f))
															{
																// Selected lowers the vertex by 0.15 from its
																// origin, deselected restores it, then BumpHeight is
																// added either way. Example: origin y 0.2,
																// BumpHeight 0.05, selected gives 0.1.
																deformableSauce.CurrentMesh.vertices[i] = b ? 
                                                                    deformableSauce.OriginMesh.vertices[i] - 0.15f * 
                                                                    Vector3.up : deformableSauce.OriginMesh.vertices[i];
																deformableSauce.CurrentMesh.vertices[i] += new Vector3(0f, 
                                                                    deformableSauce.BumpHeight, 0f);
															}
														}

														// A deselect while the mush is active and has moved
														// over 0.01 from its enter position applies the
														// vertices only after the TS_0_5 timer.
														if (!b && mushComponent.gameObject.activeInHierarchy && 
                                                            Vector3.Distance(mushComponent.transform.position, 
                                                                             mushComponent.EnterPosition) > 0.01f)
														{
															Observable
	                    										.Timer(StaticVariables.TS_0_5)
	                    										.Subscribe(_ => {
																	mesh.vertices = deformableSauce.CurrentMesh.vertices;
	                    										}).AddTo(Disposer)
										          				.AddTo(plateComponent.Disposer)
	        													.AddTo(wok.Disposer)
	        													.AddTo(riceComponent.Disposer)
	        													.AddTo(mushComponent.Disposer);
															return;
														}

														// Every other case applies the computed vertices
														// immediately.
														mesh.vertices = deformableSauce.CurrentMesh.vertices;
									          		}).AddTo(Disposer)
				        							.AddTo(plateComponent.Disposer)
				    								.AddTo(wok.Disposer)
				    								.AddTo(riceComponent.Disposer)
    												.AddTo(mushComponent.Disposer);
									}).AddTo(Disposer)
				        			.AddTo(plateComponent.Disposer)
    								.AddTo(wok.Disposer)
    								.AddTo(riceComponent.Disposer);
					        }).AddTo(Disposer)
        				        .AddTo(plateComponent.Disposer)
								.AddTo(wok.Disposer);
		        }).AddTo(Disposer)
    				.AddTo(plateComponent.Disposer);
			}).AddTo(Disposer);
	}
}
