/*
 * Keeps a pool of inactive instances for each cheese prefab and turns dragging a cheese entity
 * onto a pizza into a scatter of cheese sprites over the sauce. Pools are reset by two streams:
 * the camera settling on the cleaning target, and a recipe starting. When a recipe starts, cheese
 * entities tagged for it get their prefab warmed up. For each pizza entity, dragging a cheese
 * takes one pooled instance as the drag target. Dropping it on a sauced pizza spawns the sprites,
 * and each spent instance is replaced when it is destroyed.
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
using Random = UnityEngine.Random;

public class CheeseSystem : SystemBehaviour
{
	/* Stream System */
	[Inject]
	StreamSystem StreamSystem { get; set; }

	[Inject]
	public StageNavigationEntities StageNavigationEntities { get; set; }

	/// <summary>
	/// Maps each cheese prefab to its inactive instances. Destroyed entries may linger as
	/// Unity-null until a drag prunes them.
	/// </summary>
	Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();

	/* Private */
	IGroup PizzaEntities;
	IGroup CheeseEntities;

	/// <summary>
	/// Number of instances created the first time a prefab is seen after the pool was emptied.
	/// </summary>
	const int WarmUpCount = 1;

	/// <summary>
	/// Holds subscriptions tied to the current recipe or pool. It is cleared whenever the pool is
	/// reset, so handlers from a previous recipe stop firing.
	/// </summary>
	CompositeDisposable CheeseDisposer = new CompositeDisposable();

	/// <summary>
	/// Reassigned through the out parameter of TryGetValue, so it points at the pool's own list and
	/// removals from it change the pool directly.
	/// </summary>
	List<GameObject> SelectedCheeses = new List<GameObject>();
	/// <summary>
	/// Scratch buffer for pruning entries; it is cleared after every use.
	/// </summary>
	List<GameObject> RemoveCheeses = new List<GameObject>();

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		PizzaEntities = base.CreateGroup(typeof(PizzaComponent));
		// Only entities carrying both a cheese and a drag component take part in dragging.
		CheeseEntities = base.CreateGroup(typeof(CheeseComponent), typeof(DragComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		StreamSystem.CameraStream
					.Subscribe(cc =>
					{
						// Cleanup runs only once the camera targets the cleaning spot and has come
						// to rest.
						if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning ||
							cc.State.Value != CameraState.Idle)
							return;

						CheeseDisposer.Clear();
						// ToList snapshots the lists before Pool.Clear empties the dictionary that
						// the coroutine would otherwise read from.
						StartCoroutine(Pool.Values.ToList().Destroy());
						Pool.Clear();
					})
					.AddTo(Disposer);

		StreamSystem.RecipeStartedAndFaded
					.Where(e => e != null)
					.Subscribe(e =>
					{
						RecipeTagComponent recipeTag = e.GetComponent<RecipeTagComponent>();

						// Drops the previous recipe's warm-up subscription before adding one for
						// the new recipe.
						CheeseDisposer.Clear();
						// Accepts untagged cheese entities, plus tagged ones whose recipe name
						// matches the recipe just started.
						CheeseEntities.OnAdd()
									  .Where(entity => !entity.HasComponent<RecipeTagComponent>() ||
													   (entity.HasComponent<RecipeTagComponent>() &&
														entity.GetComponent<RecipeTagComponent>().RecipeName ==
														recipeTag.RecipeName))
									  .Select(entity => entity.GetComponent<CheeseComponent>())
									  .Where(c => c.CheesePrefab != null)
									  .Subscribe(c =>
									  {
										  if (!Pool.ContainsKey(c.CheesePrefab))
										  {
											  // Creates a fresh list here, since this branch runs
											  // only when the prefab has no pool yet.
											  var pool = !Pool.ContainsKey(c.CheesePrefab)
																? new List<GameObject>()
																: Pool[c.CheesePrefab];

											  for (int i = 0; i < WarmUpCount; i++)
											  {
												  // Instances are parented under this system's
												  // transform and hidden until a drag claims one.
												  var result = PrefabFactory.Instantiate(c.CheesePrefab, transform, true);
												  result.SetActive(false);
												  pool.Add(result);
											  }

											  Pool.Add(c.CheesePrefab, pool);
										  }
										  else
										  {
											  // For an already pooled prefab, the recipe reuses
											  // the existing instances and just hides any that
											  // still exist.
											  foreach (var cheese in Pool[c.CheesePrefab])
											  {
												  if (cheese != null)
													  cheese.SetActive(false);
											  }
										  }
									  })
									  .AddTo(Disposer)
									  .AddTo(CheeseDisposer);

						// Clear Pooling
						if (recipeTag.RecipeName != RecipeType.Pizza)
						{
							// Only the pizza recipe keeps its pooled cheese across recipe starts.
							StartCoroutine(Pool.Values.ToList().Destroy());
							Pool.Clear();
						}
					})
					.AddTo(Disposer);

		// Each pizza added registers its own cheese-drag handler, disposed together with that
		// pizza.
		PizzaEntities.OnAdd()
					  .Subscribe(pizzaEntity =>
					  {
						  PizzaComponent pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();

						  CheeseEntities.OnAdd()
										.Subscribe(cheeseEntity =>
										{
											CheeseComponent cheeseComponent = cheeseEntity.GetComponent<CheeseComponent>();
											DragComponent dragComponent = cheeseEntity.GetComponent<DragComponent>();

											// Reacts only when dragging begins, not to repeated
											// true values, and only while this cheese has not
											// already been put on a pizza.
											dragComponent.Dragging
														 .DistinctUntilChanged()
														 .Where(b =>
																b && cheeseComponent.CheesePrefab != null &&
																!cheeseComponent.IsAdded)
														 .Subscribe(unused =>
														 {
															 GameObject selectedCheese = null;
															 if (Pool.TryGetValue(cheeseComponent.CheesePrefab, out SelectedCheeses))
															 {
																 // Takes the first live instance. Destroyed entries
																 // ahead of it are collected so they can be pruned
																 // from the list.
																 foreach (var cheese in SelectedCheeses)
																 {
																	 if (cheese != null)
																	 {
																		 selectedCheese = cheese;
																		 break;
																	 }
																	 
																	 RemoveCheeses.Add(cheese);
																 }

																 foreach (var removeCheese in RemoveCheeses)
																 {
																	 SelectedCheeses.Remove(removeCheese);
																 }
																 RemoveCheeses.Clear();

																 if (selectedCheese != null)
																 {
																	 selectedCheese.transform.position = dragComponent.transform.position;

																	 // The pooled instance becomes what the drag moves in
																	 // place of the entity itself.
																	 dragComponent.Target.Value = selectedCheese;

																	 // Fires once, the first time the target clears while
																	 // the pizza has sauce or cheese on it. If the drag
																	 // was not released at that moment, no cheese is
																	 // scattered for this pickup.
																	 dragComponent.Target.DistinctUntilChanged()
																				  .Where(t => t == null &&
																							  (pizzaComponent.State.Value ==
																							   PizzaState.AddedSauce ||
																							   pizzaComponent.State.Value ==
																							   PizzaState.AddedCheese))
																				  .FirstOrDefault()
																				  .Where(_ => dragComponent.Release)
																				  .Subscribe(useless =>
																							 {
																								 cheeseComponent.gameObject
																												.SetActive(false);

																								 BoxCollider sauceCollider =
																									 pizzaComponent.PizzaSauce
																												   .GetComponent<
																										 BoxCollider>();
																								 // Top face of the sauce collider, so sprites sit on
																								 // the sauce surface.
																								 float sauceY = sauceCollider.bounds.center.y +
																												sauceCollider.bounds.extents
																															 .y;

																								 float incleanceAngle = 0f;
																								 float incleanceLength = 0f;

																								 // Half-width of the sauce along X, used as the
																								 // radius scale.
																								 float sauceMaxX = sauceCollider.bounds.extents
																																.x;

																								 // About a quarter of the sprites, rounded up, form
																								 // an inner ring; the rest form an outer ring. For
																								 // example, CheeseCount 10 gives 3 inner sprites at
																								 // 120°, 240° and 360°, placed 15–45% of the
																								 // half-width out, and 7 outer sprites spaced about
																								 // 51.4° apart at 45–75%.
																								 int area1Count = Mathf.CeilToInt(
																										 cheeseComponent.CheeseCount *
																										 0.25f);
																								 for (int i = 0;
																									  i <
																									  cheeseComponent
																										  .CheeseCount;
																									  i++)
																								 {
																									 if (i < area1Count)
																									 {
																										 incleanceAngle += 2f *
																														   Mathf.PI /
																														   area1Count;
																										 incleanceLength =
																											 Random.Range(sauceMaxX * 0.15f,
																														  sauceMaxX * 0.45f);
																									 }
																									 else
																									 {
																										 // Restarts the angle for the outer ring. The divisor
																										 // cannot be zero here, because this branch runs only
																										 // when CheeseCount exceeds area1Count.
																										 if (i == area1Count)
																											 incleanceAngle = 0f;

																										 incleanceAngle += 2f *
																														   Mathf.PI /
																														   (cheeseComponent
																															   .CheeseCount -
																															area1Count);
																										 incleanceLength =
																											 Random.Range(sauceMaxX * 0.45f,
																														  sauceMaxX * 0.75f);
																									 }

																									 float positionX =
																										 sauceCollider.bounds.center
																													  .x +
																										 incleanceLength *
																										 Mathf.Cos(incleanceAngle);
																									 float positionZ =
																										 sauceCollider.bounds.center
																													  .z +
																										 incleanceLength *
																										 Mathf.Sin(incleanceAngle);

																									 var cheeseSpriteObject =
																										 PrefabFactory
																											 .Instantiate(cheeseComponent.CheeseSpritePrefabs[Random.Range(0, cheeseComponent.CheeseSpritePrefabs.Length)],
																												   pizzaComponent.PizzaSauce
																																 .transform,
																												   true);
																									 cheeseSpriteObject.transform
																													   .position =
																										 new Vector3(
																											 positionX,
																											 sauceY,
																											 positionZ);
																									 cheeseSpriteObject.transform
																													   .localEulerAngles =
																										 new Vector3(
																											 cheeseSpriteObject
																												 .transform
																												 .localEulerAngles.x,
																											 Random.Range(0, 360f),
																											 cheeseSpriteObject
																												 .transform
																												 .localEulerAngles
																												 .z);

																									 // When any of these sprites is disabled, the cheese
																									 // entity is shown again and can be dragged onto a
																									 // pizza once more.
																									 cheeseSpriteObject
																										 .OnDisableAsObservable()
																										 .Subscribe(a =>
																													{
																														cheeseComponent
																															.IsAdded =
																															false;
																														cheeseComponent
																															.gameObject
																															.SetActive(
																																true);
																													})
																										 .AddTo(Disposer)
																										 .AddTo(
																											 cheeseComponent
																												 .Disposer)
																										 .AddTo(CheeseDisposer);

																									 // One record is published per sprite placed.
																									 EventSystem.Publish<CheeseAddRecord>(
																										 new CheeseAddRecord(
																											 cheeseSpriteObject));
																								 }

																								 pizzaComponent.State.Value =
																									 PizzaState.AddedCheese;
																								 cheeseComponent.IsAdded =
																									 true;
																							 })
																				  .AddTo(Disposer)
																				  .AddTo(pizzaComponent.Disposer)
																				  .AddTo(cheeseComponent.Disposer);

																	 // The claimed instance leaves the pool while it is
																	 // in use.
																	 selectedCheese.SetActive(true);

																	 SelectedCheeses.Remove(selectedCheese);
																	 Pool[cheeseComponent.CheesePrefab] = SelectedCheeses;

																	 // A destroyed instance is replaced by a new hidden
																	 // one in the same prefab's pool, so the pool keeps
																	 // its size. This is skipped while the application
																	 // quits.
																	 selectedCheese.OnDestroyAsObservable()
																				   .Subscribe(_ =>
																							  {
																								  if (EcsApplication.IsQuitting)
																									  return;
																								  GameObject result = PrefabFactory.Instantiate(cheeseComponent.CheesePrefab, transform, true);
																								  result.SetActive(false);
																								  Pool[cheeseComponent.CheesePrefab].Add(result);
																							  })
																				   .AddTo(Disposer)
																				   .AddTo(cheeseComponent.Disposer)
																				   .AddTo(CheeseDisposer);
																 }
															 }
														 })
														 .AddTo(Disposer)
														 .AddTo(pizzaComponent.Disposer)
														 .AddTo(cheeseComponent.Disposer);
										})
										.AddTo(Disposer)
										.AddTo(pizzaComponent.Disposer);
					  })
					  .AddTo(Disposer);
	}
}
