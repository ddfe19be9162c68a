/*
 * Keeps a pool of drip particle instances for pouring entities and makes each playing instance
 * follow its pour target. The work starts once a simulation-space entity supplies a transform. On
 * each recipe start, pourable entities that ask for warm-up get one instance per drip prefab. Each
 * instance simulates in that transform and reports collisions on the entity's layer mask as
 * SauceParticle records. When a pourable target is set, an instance is taken from the pool, played
 * and registered in SauceTargetTable; when the target is cleared, the instance is stopped and
 * handed back. A cleaning-camera idle state or a recipe restart empties the tables and destroys
 * the pooled instances, either through a coroutine or at once.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Zenject;

public class PourSauceSystem: SystemBehaviour
{
		IGroup SauceSimulationSpaceEntities;
		IGroup PourSauceEntities;
		Transform SauceSimulationSpace;

		/// <summary>
		/// Number of instances created per drip prefab when its pool entry is first built.
		/// </summary>
		const int WarmUpCount = 1;
		Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
		/// <summary>
		/// Unity module structs write through to their particle system, so setting fields on these
		/// copies changes the instance itself.
		/// </summary>
		ParticleSystem.MainModule MainModule;
		ParticleSystem.CollisionModule CollisionModule;
		/// <summary>
		/// Holds the recipe-scoped warm-up subscription. Clearing it on each recipe start stops the
		/// previous recipe's filter from warming up more entities.
		/// </summary>
		CompositeDisposable SauceDisposer = new CompositeDisposable();
		/// <summary>
		/// Scratch reference. After TryGetValue it points at the pool's own list, so removals
		/// through it edit the pool entry directly.
		/// </summary>
		List<GameObject> SelectedSauceParticles = new List<GameObject>();
		/// <summary>
		/// Entries to drop are buffered here because a list cannot be changed while it is being
		/// enumerated.
		/// </summary>
		List<GameObject> RemoveSauceParticles = new List<GameObject>();

		[Inject]
		StreamSystem StreamSystem { get; set; }

		Dictionary<GameObject, ParticleSystem> SauceTable = new Dictionary<GameObject, ParticleSystem>();
		/// <summary>
		/// Maps each playing particle system to the transform it follows; Update reads it every
		/// frame.
		/// </summary>
		Dictionary<ParticleSystem, Transform> SauceTargetTable = new Dictionary<ParticleSystem, Transform>();

		public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
		{
				base.Initialize(eventSystem, poolManager, groupFactory);
				SauceSimulationSpaceEntities = CreateGroup(typeof (SauceSimulationSpace), typeof (ViewComponent));
				PourSauceEntities = CreateGroup(typeof (PourableParticlesComponent), typeof (SauceParticleComponent));
		}

		public override void OnEnable()
		{
				base.OnEnable();
				// OnDependenciesLoaded runs for each added simulation-space entity whose view has
				// a transform. The warm-up step needs that transform as its custom simulation
				// space.
				SauceSimulationSpaceEntities.OnAdd().Subscribe(entity =>
				{
						var viewComponent = entity.GetComponent<ViewComponent>();
						SauceSimulationSpace = viewComponent.Transforms.FirstOrDefault();
						if (SauceSimulationSpace != null)
						{
								OnDependenciesLoaded();
						}
				}).AddTo(Disposer);
		}

		void OnDependenciesLoaded()
		{
				// The camera branch maps to false and the restart branch to true, so the handler
				// knows whether to destroy gradually or immediately.
				StreamSystem.CameraStream
						.Where(cc =>
								cc.CameraTarget.Value.Type == CameraTargetTag.Cleaning && cc.State.Value == CameraState.Idle
						)
						.Select( _ => false)
						.Merge(
								StreamSystem.RecipeRestartedAndFaded
										.Where(e => e != null)
										.Select( _ => true)
						)
						.Subscribe(immediately =>
						{
								SauceTable.Clear();
								SauceDisposer.Clear();
								SauceTargetTable.Clear();

								if (!immediately)
								{
									// ToList snapshots the lists so the coroutine still holds them
									// after Pool.Clear below empties the dictionary.
									StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList()));
								}
								else
								{
									foreach (var list in Pool.Values.ToList())
									{
										foreach (var item in list)
										{
											Destroy(item);
										}
									}
								}
								Pool.Clear();
						}).AddTo(Disposer);

				StreamSystem.RecipeStartedAndFaded
						.Where(e => e != null)
						.Subscribe(e =>
						{
								var recipeTag = e.GetComponent<RecipeTagComponent>();

								SauceDisposer.Clear();
								SauceTargetTable.Clear();
								// Accepts entities with no recipe tag, or whose tag names the
								// recipe that just started.
								PourSauceEntities.OnAdd()
										.Where(entity => !entity.HasComponent<RecipeTagComponent>() ||
										                  entity.HasComponent<RecipeTagComponent>() &&
										                  entity.GetComponent<RecipeTagComponent>().RecipeName ==
										                  recipeTag.RecipeName)
										.Subscribe(entity =>
										{
												var pp = entity.GetComponent<PourableParticlesComponent>();
												var sauceParticleComponent = entity.GetComponent<SauceParticleComponent>();
												// Entities without WarmUp or without a drip prefab
												// get no instance here. The target handler then
												// finds no pool entry and plays nothing.
												if (!pp.WarmUp)
												{
														return;
												}
												if (pp.DripdownParticle == null)
												{
														return;
												}
												// Only the first entity seen for a prefab creates
												// instances. Later entities with the same prefab
												// only subscribe to collisions of the instances
												// already pooled.
												if (!Pool.ContainsKey(pp.DripdownParticle))
												{
														var list = !Pool.ContainsKey(pp.DripdownParticle) ? new List<GameObject>() : Pool[pp.DripdownParticle];
														for (var i = 0; i < WarmUpCount; i++)
														{
																var particle = PrefabFactory.Instantiate(pp.DripdownParticle, transform);
																var part = particle.GetComponent<ParticleSystem>();

																if (SauceTable.ContainsKey(particle))
																{
																		SauceTable[particle] = part;
																}
																else
																{
																		SauceTable.Add(particle, part);
																}

																MainModule = part.main;
																CollisionModule = part.collision;
																// Collision messages must be on for
																// OnParticleCollisionAsObservable to fire. If the
																// mask already includes the food layer, the combined
																// food layer is added as well.
																CollisionModule.sendCollisionMessages = true;
																if (CollisionModule.collidesWith.Contains(LayerUtilities.FoodLayer))
																{
																		CollisionModule.collidesWith |= LayerUtilities.CombinedFoodLayer;
																}
																MainModule.simulationSpace = ParticleSystemSimulationSpace.Custom;
																MainModule.customSimulationSpace = SauceSimulationSpace;
																// Cleared and stopped so the instance stays idle
																// until a target takes it.
																part.Clear(true);
																part.Stop();
																list.Add(particle);
																// Collisions whose layer is in the entity's mask
																// become SauceParticle records, which
																// SauceParticleSystem reacts to. TakeWhile ends the
																// stream once the particle system or the component
																// has been destroyed.
																part.OnParticleCollisionAsObservable()
																		.TakeWhile(_ => part != null && sauceParticleComponent != null)
																		.Where(col => pp.LayerMask.Contains(col.layer))
																		.Subscribe(col =>
																		{
																				sauceParticleComponent.Particles.Add(new SauceParticle(part, col));
																		}).AddTo(Disposer);
																;
														}
														Pool.Add(pp.DripdownParticle, list);
												}
												else
												{
														// Instances checked out at this moment are missing
														// from the list, so they get no subscription for
														// this entity.
														foreach (var item in Pool[pp.DripdownParticle])
														{
																if (item != null && SauceTable.ContainsKey(item))
																{
																		var part = SauceTable[item];
																		part.OnParticleCollisionAsObservable()
																				.TakeWhile(_ => part != null && sauceParticleComponent != null)
																				.Where(col => pp.LayerMask.Contains(col.layer))
																				.Subscribe(col =>
																				{
																						sauceParticleComponent.Particles.Add(new SauceParticle(part, col));
																				}).AddTo(Disposer);
																		;
																}
														}
												}
										}).AddTo(Disposer).AddTo(SauceDisposer);
						}).AddTo(Disposer);

				PourSauceEntities.OnAdd().Subscribe(entity =>
				{
						var pourableParticles = entity.GetComponent<PourableParticlesComponent>();
						var sauceParticleComponent = entity.GetComponent<SauceParticleComponent>();
						var isDragCondiment = entity.HasComponent<DragCondimentComponent>();

						// DistinctUntilChanged keeps a repeated identical target from taking a
						// second instance.
						pourableParticles.Target.DistinctUntilChanged()
								.Subscribe(target =>
								{
										if (target != null)
										{
												if (Pool.TryGetValue(pourableParticles.DripdownParticle, out SelectedSauceParticles))
												{
														// Takes the first live entry, preferring the cached
														// ParticleSystem. Destroyed entries passed on the
														// way are collected and pruned afterwards.
														foreach (var particle in SelectedSauceParticles)
														{
																if (particle != null)
																{
																		if (SauceTable.ContainsKey(particle))
																		{
																				pourableParticles.Particle.Value = SauceTable[particle];
																		}
																		if (pourableParticles.Particle.Value == null)
																		{
																				pourableParticles.Particle.Value = particle.GetComponent<ParticleSystem>();
																				if (SauceTable.ContainsKey(particle))
																				{
																						SauceTable[particle] = pourableParticles.Particle.Value;
																				}
																				else
																				{
																						SauceTable.Add(particle, pourableParticles.Particle.Value);
																				}
																		}
																		if (pourableParticles.Particle.Value != null)
																		{
																				break;
																		}
																}
																RemoveSauceParticles.Add(particle);
														}
														foreach (var removeSauceParticle in RemoveSauceParticles)
														{
																SelectedSauceParticles.Remove(removeSauceParticle);
														}
														RemoveSauceParticles.Clear();

														// The target is registered only if absent. The
														// instance is then removed from the pool list so no
														// other pourer can take it while it plays.
														if (pourableParticles.Particle.Value != null)
														{
																if (!SauceTargetTable.ContainsKey(pourableParticles.Particle.Value))
																{
																		SauceTargetTable.Add(pourableParticles.Particle.Value, target);
																}

																pourableParticles.Particle.Value.Play();
																SelectedSauceParticles.Remove(pourableParticles.Particle.Value.gameObject);
																Pool[pourableParticles.DripdownParticle] = SelectedSauceParticles;
														}
												}
										}
										else
										{
												pourableParticles.PourDisposer.Clear();
												if (pourableParticles.Particle.Value != null)
												{
														if (SauceTargetTable.ContainsKey(pourableParticles.Particle.Value))
														{
																SauceTargetTable.Remove(pourableParticles.Particle.Value);
														}

														// Drag condiments wipe their live particles at once;
														// other pourers only stop emitting and let existing
														// particles finish.
														if (isDragCondiment)
														{
																pourableParticles.Particle.Value.Clear(true);
														}
														pourableParticles.Particle.Value.Stop();
														// After a reset has cleared Pool, the instance is
														// destroyed like the rest of the pool instead of
														// being returned.
														List<GameObject> pooled;
														if (Pool.TryGetValue(pourableParticles.DripdownParticle, out pooled))
														{
																pooled.Add(pourableParticles.Particle.Value.gameObject);
														}
														else
														{
																Destroy(pourableParticles.Particle.Value.gameObject);
														}
														// Reset so the next non-null target takes a fresh
														// pooled instance.
														pourableParticles.Particle.Value = null;
												}
										}
								}).AddTo(Disposer);


						if (entity.HasComponent<PourComponent>())
						{
								var pourComponent = entity.GetComponent<PourComponent>();

								// Pour components route their pour point through the pourable
								// Target, which triggers the handler above.
								pourComponent.Target.DistinctUntilChanged()
										.Where(target => target != null && pourableParticles.DripdownParticle != null)
										.Subscribe(delegate(GameObject unused)
										{
												pourableParticles.Target.Value = pourComponent.PourPoint;

												// While a particle is assigned, PourState.Start
												// plays it and every other state stops it.
												pourComponent.State.DistinctUntilChanged()
														.Where(_ => pourableParticles.Particle.Value != null)
														.Subscribe(s =>
														{
																if (s == PourState.Start)
																{
																		pourableParticles.Particle.Value.Play();

																}
																else
																{
																		pourableParticles.Particle.Value.Stop();

																}
														}).AddTo(Disposer)
														.AddTo(pourableParticles.Disposer)
														.AddTo(pourableParticles.PourDisposer);
												;
												// When the pour target turns null, the pourable
												// Target is cleared, which returns the particle.
												// TakeWhile ends this once no particle is assigned.
												pourComponent.Target.DistinctUntilChanged()
														.TakeWhile(_ => pourableParticles.Particle.Value != null)
														.Where(t => t == null)
														.Subscribe(_ =>
														{
																pourableParticles.Target.Value = null;

														}).AddTo(Disposer)
														.AddTo(pourableParticles.Disposer);

										}).AddTo(Disposer)
										.AddTo(pourComponent.Disposer);
						}
				}).AddTo(Disposer);
		}

		/// <summary>
		/// Copies each target's position onto its particle every frame; entries leave the table
		/// when their target is cleared.
		/// </summary>
		void Update()
		{
				if (SauceTargetTable != null && SauceTargetTable.Count > 0)
				{
						foreach (var item in SauceTargetTable)
						{
								item.Key.transform.position = item.Value.position;
						}
				}
		}
}

/// <summary>
/// Published by SauceParticleSystem with the particle object it has just placed on food.
/// </summary>
public class SauceAddRecord
{
		public GameObject Target;

		public SauceAddRecord(GameObject target)
		{
				Target = target;
		}
}
