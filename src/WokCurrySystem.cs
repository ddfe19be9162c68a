/*
 * Manages the curry in a wok cooking stage: a pool of curry portions, the wok mouth's collider and
 * placement, and the colour of the food. OnEnable wires every stream. Recipe-start and
 * cleaning-camera events fill, reset or destroy the pool of inactive curry portions. Once a wok
 * pan, a plate named "Plate…" and a wok have all been added, one large subscription graph links
 * the curry's fill percentage, the wok's state and the sauce pours. It resizes the mouth collider,
 * tints absorbed items, moves the wok mouth from pan to plate, and puts up to four pooled portions
 * on the plate. The Pool, ColorTable, LastTime and scratch lists are shared by every handler, and
 * any reset event clears them.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class WokCurrySystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem { get; set; }

    [Inject]
    StageNavigationEntities StageNavigationEntities { get; set; }

    /// <summary>
    /// Local position the wok mouth takes under the plate's transform once the wok state reaches
    /// AddedCondiments or later.
    /// </summary>
    public Vector3 PlatePosition;

    /// <summary>
    /// Local position the wok mouth takes under the pan's "Container/Model" child while the state
    /// is below AddedCondiments.
    /// </summary>
    public Vector3 WokPanPosition;

    /// <summary>
    /// Source vertices for a selected portion's quadrant. It is read with the curry mesh's vertex
    /// indices, so it needs at least as many vertices as that mesh.
    /// </summary>
    public Mesh CurryShapeOnPlate;

    public GameObject CurryPrefab;

    /// <summary>
    /// Inactive curry instances keyed by prefab. Only CurryPrefab is ever used as a key, and
    /// portions taken for the plate are removed from its list.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// First-seen collider center and size for each wok mouth, so every resize scales from the
    /// original box rather than from an already-shrunk one.
    /// </summary>
    private Dictionary<WokComponent, Vector3[]> MouthColliderBase = new Dictionary<WokComponent, Vector3[]>();

    /// <summary>
    /// Caches each absorbed item's ColorComponent so the tint pass avoids repeated GetComponent
    /// calls; cleared with the pool.
    /// </summary>
    private Dictionary<GameObject, ColorComponent> ColorTable = new Dictionary<GameObject, ColorComponent>();    

    private IGroup WokEntities;

    private IGroup CurryEntities;

    private IGroup PlateEntities;

    private IGroup WokPanEntities;

    private IGroup WokCurryEntities;

    private IGroup WokSauceEntities;

    /// <summary>
    /// Holds the per-portion enable and destroy subscriptions so a new recipe or a cleaning reset
    /// can drop them in one call.
    /// </summary>
    private CompositeDisposable CurryDisposer = new CompositeDisposable();

    /// <summary>
    /// Scratch reference; TryGetValue replaces it with the pool's own list, so removals through it
    /// change the pool directly.
    /// </summary>
    private List<GameObject> SelectedCurries = new List<GameObject>();

    private List<GameObject> RemoveCurries = new List<GameObject>();

    /// <summary>
    /// Both the pool size and the number of plate quadrants; a portion's index 0 to 3 picks its
    /// corner and its vertex quadrant.
    /// </summary>
    private const int MaxCount = 4;

    /// <summary>
    /// Minimum seconds between tint passes, measured against LastTime, which every curry
    /// subscription shares.
    /// </summary>
    private float WaitTime = 1.0f;

    private float LastTime = 0.0f;

    /// <summary>
    /// Quiet window for the Throttle on sauce deformation events: a check runs only after one
    /// second with no further matching event.
    /// </summary>
    private TimeSpan OneSecond = TimeSpan.FromSeconds(1.0);

    /// <summary>
    /// Builds the entity groups the stream handlers in OnEnable read; each group holds entities
    /// that carry all the listed component types.
    /// </summary>
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.WokPanEntities = this.CreateGroup(new Type[]
        {
            typeof(WokPanComponent)
        });

        // Wok entities need a Rigidbody as well as the colour and mouth components, so a wok
        // without one never triggers the setup below.
        this.WokEntities = this.CreateGroup(new Type[] {
            typeof(ParticleColorComponent),
            typeof(WokComponent),            
            typeof(Rigidbody)
        });

        this.CurryEntities = this.CreateGroup(new Type[]
        {
            typeof(DeformableSauceComponent),
            typeof(CurryComponent),
            typeof(MeshFilter),
            typeof(MeshRenderer)
        });

        this.PlateEntities = this.CreateGroup(new Type[]
        {
            typeof(PlateComponent)
        });

        // Curry portions on the plate; their SauceMushComponent colours are set by the sauce
        // checks and their Animator by selection.
        this.WokCurryEntities = this.CreateGroup(new Type[] {
            typeof(SauceMushComponent),
            typeof(Animator)
        });

        this.WokSauceEntities = this.CreateGroup(new Type[] {
            typeof(WokSauceComponent),
            typeof(PourComponent)
        });
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Resets everything once the camera targets the cleaning area and becomes idle; other
        // camera updates are ignored.
        this.StreamSystem.CameraStream.Subscribe((CameraComponent cc) =>
        {
            if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle)
            {
                return;
            }

            // Dropping the per-portion hooks first matters: a destroy hook still live after
            // Pool.Clear would index a CurryPrefab key that no longer exists.
            this.CurryDisposer.Clear();

            // Hands all pooled lists to DestroyUtilities.Destroy as a coroutine with zero delay,
            // then forgets them and the cached colour components.
            this.StartCoroutine(DestroyUtilities.Destroy(this.Pool.Values.ToList(), 0.0f));
            this.Pool.Clear();
            this.ColorTable.Clear();
        }).AddTo(base.Disposer);

        // Each recipe start rebuilds or reuses the wok pool for the wok recipe and tears it down
        // for any other recipe.
        this.StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e =>
        {
            var tag = e.GetComponent<RecipeTagComponent>();

            // Drops the enable and destroy hooks from the previous round before portions are
            // reused.
            this.CurryDisposer.Clear();

            if (this.CurryPrefab != null)
            {
                if (tag.RecipeName == RecipeType.Wok)
                {
                    // First wok recipe: creates MaxCount (4) inactive instances parented under
                    // this system and stores them under the prefab key.
                    if (!this.Pool.ContainsKey(this.CurryPrefab))
                    {
                        var curries = !this.Pool.ContainsKey(this.CurryPrefab) ? new List<GameObject>() : this.Pool[this.CurryPrefab];

                        for (int i = 0; i < MaxCount; i++)
                        {
                            var curry = base.PrefabFactory.Instantiate(this.CurryPrefab, base.transform);
                            curry.name = this.CurryPrefab.name + "(Wok)";
                            curry.SetActive(false);

                            curries.Add(curry);
                        }

                        this.Pool.Add(this.CurryPrefab, curries);
                    }
                    else
                    {
                        // Later wok recipes reuse the existing pool, only hiding the entries Unity
                        // has not destroyed.
                        foreach (var curry in this.Pool[this.CurryPrefab])
                        {
                            if (curry != null)
                            {
                                curry.SetActive(false);
                            }
                        }
                    }
                }
            }

            // Any non-wok recipe destroys the pool, even when CurryPrefab is null.
            if (tag.RecipeName != RecipeType.Wok)
            {
                this.StartCoroutine(DestroyUtilities.Destroy(this.Pool.Values.ToList(), 0.0f));
                this.Pool.Clear();
                this.ColorTable.Clear();
            }
        }).AddTo(base.Disposer);

        // CombineLatest fires once all three groups have added an entity and again whenever any of
        // them adds another, so each new combination builds a fresh set of subscriptions below.
        // Plates are kept only when their name starts with "Plate".
        var wokAndplateAdded = this.WokPanEntities.OnAdd()
            .CombineLatest(
                this.PlateEntities.OnAdd().Select(entity => entity.GetComponent<PlateComponent>()).Where(plateComponent => plateComponent.name.StartsWith("Plate")),
                this.WokEntities.OnAdd(),
                (wokPanEntity, plateComponent, wokEntity) =>
                {
                    var wokPanComponent = wokPanEntity.GetComponent<WokPanComponent>();

                    if (wokPanComponent == null)
                    {
                        return false;
                    }

                    // Requires the pan to have a "Container/Absorb" child; its AbsorbComponent
                    // supplies the items and interaction area used below.
                    var wokPanAbsorb = wokPanComponent.transform.Find("Container/Absorb").GetComponent<AbsorbComponent>();

                    if (plateComponent == null)
                    {
                        return false;
                    }

                    var plateAbsorb = plateComponent.transform.Find("Container/Absorb").GetComponent<AbsorbComponent>();

                    var wokParticleComponent = wokEntity.GetComponent<ParticleColorComponent>();

                    if (wokParticleComponent == null)
                    {
                        return false;
                    }

                    // Switches off every particle system listed by the wok's
                    // ParticleColorComponent.
                    wokParticleComponent.Particles.ForEachRun(ps => ps.gameObject.SetActive(false));

                    var wokPanMouthComponent = wokEntity.GetComponent<WokComponent>();

                    if (wokPanMouthComponent == null)
                    {
                        return false;
                    }

                    // Parent the wok mouth returns to whenever the state drops below
                    // AddedCondiments.
                    var container = wokPanComponent.transform.Find("Container/Model");

                    // Only the first sighting of a mouth records its collider, so later
                    // combinations reuse the original dimensions.
                    if (!this.MouthColliderBase.ContainsKey(wokPanMouthComponent))
                    {
                        this.MouthColliderBase.Add(wokPanMouthComponent, new[] { wokPanMouthComponent.Collider.center, wokPanMouthComponent.Collider.size });
                    }

                    var center = this.MouthColliderBase[wokPanMouthComponent][0];

                    var size = wokPanMouthComponent.Collider.size;                   

                    size = this.MouthColliderBase[wokPanMouthComponent][1];

                    // Each curry entity added afterwards gets its own sauce, collision, fill,
                    // state and selection handlers, all closing over this wok, pan and plate.
                    this.CurryEntities.OnAdd().Subscribe(curryEntity =>
                    {
                        var deformableSauce = curryEntity.GetComponent<DeformableSauceComponent>();

                        var mat = curryEntity.GetComponent<MeshRenderer>().material;

                        var curryComponent = curryEntity.GetComponent<CurryComponent>();

                        var curryCollider = curryComponent.GetComponent<Collider>();

                        var mesh = curryEntity.GetComponent<MeshFilter>().mesh;

                        // Original bubble values of the material, restored whenever the wok goes
                        // back to the pan.
                        var originRippleRange = mat.GetFloat(StaticVariables.BubbleRippleRange);

                        var originSpeed = mat.GetFloat(StaticVariables.BubbleSpeed);

                        // Each sauce entity's pour start copies its colour into the curry, and its
                        // deformation events drive the portion colours.
                        this.WokSauceEntities.OnAdd().Subscribe(sauceEntity =>
                        {
                            var wokSauceComponent = sauceEntity.GetComponent<WokSauceComponent>();

                            var pour = sauceEntity.GetComponent<PourComponent>();

							var wokSauce = sauceEntity.GetComponent<FluidSauceComponent>();

							pour.State.DistinctUntilChanged().Where(state => state == PourState.Start).Subscribe(_ =>
							{
								curryComponent.SauceColor = wokSauceComponent.SauceColor;
							}).AddTo(base.Disposer, curryComponent.Disposer, wokPanComponent.Disposer, wokSauceComponent.Disposer);

							// Listens only while the mesh exists, and only to events for this
							// curry's deformable sauce while this sauce's colour matches the
							// deformable's colour.
							base.EventSystem.OnEvent<DeformableSauceUpdateEvent>()
                            .TakeWhile(_ => mesh != null)
							.Where(e => deformableSauce == e.DeformableSauce && wokSauce.SauceColor == deformableSauce.Color.Value)
							.Throttle(OneSecond).Subscribe(_ =>
							{
								// Sets every portion's colour to the sauce's mush colour when the
								// mesh has no vertex colours or any clear one. Otherwise it does
								// so when at least half of them equal the sauce colour. For
								// example, 60 matches out of 100 vertices gives 0.6, which passes.
								if (mesh.colors == null || mesh.colors.Length == 0 || mesh.colors.Any(color => color == Color.clear))
								{
									foreach (var wokCurry in WokCurryEntities.Entities.Select(e => e.GetComponent<SauceMushComponent>()))
									{
										wokCurry.Color.Value = wokSauceComponent.MushColor;
									}
								}
								else if (mesh.colors.Where(color => color == wokSauce.SauceColor || color == Color.clear).Count() / (float)mesh.colors.Length >= 0.50f)
								{
									foreach (var wokCurry in WokCurryEntities.Entities.Select(e => e.GetComponent<SauceMushComponent>()))
									{
										wokCurry.Color.Value = wokSauceComponent.MushColor;
									}
								}
							}).AddTo(base.Disposer, curryComponent.Disposer, wokPanComponent.Disposer, wokSauceComponent.Disposer);
						}).AddTo(base.Disposer, curryComponent.Disposer, wokPanComponent.Disposer);

                        // Stops the curry and the mouth collider from colliding with the pan's
                        // interaction area, and each item later absorbed by the pan ignores the
                        // curry too.
                        if (wokPanAbsorb != null)
                        {
                            if (wokPanAbsorb.InteractionArea.Value != null)
                            {
                                Physics.IgnoreCollision(wokPanAbsorb.InteractionArea.Value.GetComponent<Collider>(), curryCollider);
                                Physics.IgnoreCollision(wokPanAbsorb.InteractionArea.Value.GetComponent<Collider>(), wokPanMouthComponent.Collider);
                            }                           

                            wokPanAbsorb.Items.ObserveAdd().Subscribe(item =>
                            {
                                // Gathers the mesh and box colliders on the item and its children;
                                // other collider types are not excluded.
                                var cols = item.Value.GetComponentsInChildren<MeshCollider>().Select(col => (Collider)col).ToList();
                                cols.AddRange(item.Value.GetComponentsInChildren<BoxCollider>().Select(col => (Collider)col));

                                foreach (var col in cols)
                                {
                                    Physics.IgnoreCollision(col, curryCollider);
                                }
                            }).AddTo(base.Disposer, curryComponent.Disposer, wokPanAbsorb.Disposer);
                        }

                        // The same exclusions for the plate, applied only when its interaction
                        // area is already set when the curry is added.
                        if (plateAbsorb != null && plateAbsorb.InteractionArea.Value != null)
                        {
                            Physics.IgnoreCollision(plateAbsorb.InteractionArea.Value.GetComponent<Collider>(), curryCollider);
                            Physics.IgnoreCollision(plateAbsorb.InteractionArea.Value.GetComponent<Collider>(), wokPanMouthComponent.Collider);

                            plateAbsorb.Items.ObserveAdd().Subscribe(item =>
                            {
                                var cols = item.Value.GetComponentsInChildren<MeshCollider>().Select(col => (Collider)col).ToList();
                                cols.AddRange(item.Value.GetComponentsInChildren<BoxCollider>().Select(col => (Collider)col));

                                foreach (var col in cols)
                                {
                                    Physics.IgnoreCollision(col, curryCollider);
                                }
                            }).AddTo(base.Disposer, curryComponent.Disposer, plateAbsorb.Disposer);
                        }

                        // Grows the mouth collider's height with the fill fraction p, measured
                        // from the recorded base box. For example, a base center y of 0 and height
                        // 2 with p 0.5 give center y 0.5 and height 1.
                        deformableSauce.CurrentPercentage.DistinctUntilChanged().Subscribe(p =>
                        {
                            wokPanMouthComponent.Collider.center = new Vector3(center.x, center.y + 0.5f * p * size.y, center.z);

                            wokPanMouthComponent.Collider.size = new Vector3(size.x, p * size.y, size.z);

                            // Advances the wok from AddedIngredients to AddedCurry once the fill
                            // passes the curry's completion threshold; other states are left
                            // alone.
                            if (p > curryComponent.CompletePercentage && wokPanMouthComponent.State.Value == WokState.AddedIngredients)
                            {
                                wokPanMouthComponent.State.Value = WokState.AddedCurry;
                            }

                        }).AddTo(base.Disposer, deformableSauce.Disposer, curryComponent.Disposer);

                        deformableSauce.CurrentPercentage.DistinctUntilChanged().Subscribe(p =>
                        {
                            // Tints only at exactly empty or full, or when more than WaitTime has
                            // passed since the last pass of any curry, which limits this work
                            // during continuous filling.
                            if (p == 0.0f || p == 1.0f || Time.time > this.LastTime + this.WaitTime)
                            {
                                // Plate items come first, then pan items, with identical steps;
                                // each found ColorComponent is written back to ColorTable.
                                foreach (var item in plateAbsorb.Items)
                                {
                                    ColorComponent colorComponent = null;

                                    if (this.ColorTable.ContainsKey(item))
                                    {
                                        colorComponent = this.ColorTable[item];
                                    }

                                    if (colorComponent == null)
                                    {
                                        colorComponent = item.GetComponent<ColorComponent>();
                                    }
                                    
                                    if (colorComponent != null)
                                    {
                                        if (p > 0.0f)
                                        {
                                            // Each pass moves the overlay a fraction p toward the
                                            // sauce colour, so p 0.5 moves it halfway from its
                                            // current value. The effect compounds over repeated
                                            // passes.
                                            colorComponent.OverlayColor.Value = Color.Lerp(colorComponent.OverlayColor.Value, curryComponent.SauceColor, p);
                                        }
                                        else
                                        {
                                            // At zero fill the overlay is reset to mid grey.
                                            colorComponent.OverlayColor.Value = new Color(0.50f, 0.50f, 0.50f, 1.0f);
                                        }

                                        if (this.ColorTable.ContainsKey(item))
                                        {
                                            this.ColorTable[item] = colorComponent;
                                        }
                                        else
                                        {
                                            this.ColorTable.Add(item, colorComponent);
                                        }
                                    }
                                }

                                foreach (var item in wokPanAbsorb.Items)
                                {
                                    ColorComponent colorComponent = null;

                                    if (this.ColorTable.ContainsKey(item))
                                    {
                                        colorComponent = this.ColorTable[item];
                                    }

                                    if (colorComponent == null)
                                    {
                                        colorComponent = item.GetComponent<ColorComponent>();
                                    }
                                    
                                    if (colorComponent != null)
                                    {
                                        if (p > 0.0f)
                                        {
                                            colorComponent.OverlayColor.Value = Color.Lerp(colorComponent.OverlayColor.Value, curryComponent.SauceColor, p);
                                        }
                                        else
                                        {
                                            colorComponent.OverlayColor.Value = new Color(0.50f, 0.50f, 0.50f, 1.0f);
                                        }

                                        if (this.ColorTable.ContainsKey(item))
                                        {
                                            this.ColorTable[item] = colorComponent;
                                        }
                                        else
                                        {
                                            this.ColorTable.Add(item, colorComponent);
                                        }
                                    }
                                }

                                // Records the pass time here, so the next pass waits WaitTime
                                // unless p hits 0 or 1.
                                this.LastTime = Time.time;
                            }

                        }).AddTo(base.Disposer, deformableSauce.Disposer, curryComponent.Disposer);

                        // Maps each distinct wok state to the sauce state, the mouth's parent,
                        // scale and bubbles, curry visibility, and the plate portions. The
                        // comparisons rely on the WokState enum's order.
                        wokPanMouthComponent.State.DistinctUntilChanged().Subscribe(
                            (WokState state) =>
                            {
                                // Before ingredients the sauce returns to its origin shape and the
                                // curry's children are detached; from then on it is marked
                                // completed.
                                if (state < WokState.AddedIngredients)
                                {
                                    deformableSauce.State.Value = SauceState.Origin;
                                    curryComponent.transform.DetachChildren();
                                }
                                else
                                {
                                    deformableSauce.State.Value = SauceState.Completed;
                                }

                                // Below AddedCondiments the mouth sits in the pan at 0.727 scale
                                // with the original bubbling; from then on it sits on the plate at
                                // 0.625 scale with the bubbles stopped.
                                if (state < WokState.AddedCondiments)
                                {
                                    wokPanMouthComponent.transform.SetParent(container);
                                    wokPanMouthComponent.transform.localScale = 0.727f * Vector3.one;                                    
                                    wokPanMouthComponent.transform.localRotation = Quaternion.identity;
                                    wokPanMouthComponent.transform.localPosition = this.WokPanPosition;

                                    mat.SetFloat(StaticVariables.BubbleRippleRange, originRippleRange);

                                    mat.SetFloat(StaticVariables.BubbleSpeed, originSpeed);
                                }
                                else
                                {
                                    wokPanMouthComponent.transform.SetParent(plateComponent.transform);
                                    wokPanMouthComponent.transform.localScale = 0.625f * Vector3.one;                                    
                                    wokPanMouthComponent.transform.localRotation = Quaternion.identity;                                   
                                    wokPanMouthComponent.transform.localPosition = this.PlatePosition;

                                    mat.SetFloat(StaticVariables.BubbleRippleRange, 0.0f);

                                    mat.SetFloat(StaticVariables.BubbleSpeed, 0.0f);
                                }

                                // In the raw state the mouth moves to the ignore-physics layer and
                                // the curry is hidden; every other state uses the sauce layer and
                                // shows it.
                                if (state == WokState.Raw)
                                {
                                    wokPanMouthComponent.gameObject.layer = LayerUtilities.IgnorePhysicsLayer;

                                    deformableSauce.State.Value = SauceState.Origin;

                                    curryComponent.gameObject.SetActive(false); ;
                                }
                                else
                                {
                                    wokPanMouthComponent.gameObject.layer = LayerUtilities.SauceLayer;

                                    curryComponent.gameObject.SetActive(true);
                                }

                                if (state == WokState.AddedRice)
                                {
                                    // Takes up to MaxCount portions from the pool, one per
                                    // iteration, each becoming index i for its plate corner.
                                    for (int i = 0; i < MaxCount; i++)
                                    {
                                        GameObject curry = null;

                                        if (this.Pool.TryGetValue(this.CurryPrefab, out this.SelectedCurries))
                                        {
                                            // Picks the first live entry, queuing destroyed
                                            // entries for removal until it finds one; removal
                                            // waits until after the loop so the list is not
                                            // changed while being enumerated.
                                            foreach (var g in this.SelectedCurries)
                                            {
                                                if (g != null)
                                                {
                                                    curry = g;
                                                    break;
                                                }

                                                this.RemoveCurries.Add(g);
                                            }

                                            foreach (var g in this.RemoveCurries)
                                            {
                                                this.SelectedCurries.Remove(g);
                                            }

                                            this.RemoveCurries.Clear();

                                            if (curry != null)
                                            {
                                                var sauceMushComponent = curry.GetComponent<SauceMushComponent>();

                                                // Places the portion once it is enabled: parented to
                                                // the plate at unit scale, offset by its collider
                                                // extents into a corner. i 0 gives (-x, -z), 1 gives
                                                // (+x, -z), 2 gives (-x, +z) and 3 gives (+x, +z),
                                                // each raised by extents.y.
                                                curry.OnEnableAsObservable()
                                                .FirstOrDefault()
                                                .Subscribe(_ =>
                                                {
                                                    curry.transform.SetParent(plateComponent.transform);

                                                    curry.transform.localScale = Vector3.one;

                                                    var extents = curry.GetComponent<Collider>().bounds.extents;

                                                    curry.transform.position = plateComponent.transform.position + new Vector3((i % 2 != 0 ? 1 : -1) * extents.x,
                                                        extents.y, (i < 2 ? -1 : 1) * extents.z);

                                                    // The identity chooses which vertex quadrant the
                                                    // selection handler reshapes, matching the corner
                                                    // chosen above.
                                                    sauceMushComponent.Identity = i;

                                                }).AddTo(base.Disposer, this.CurryDisposer);

                                                curry.SetActive(true);

                                                // Taking the portion out of the pool list keeps the
                                                // next iteration from picking it again.
                                                this.SelectedCurries.Remove(curry);

                                                this.Pool[this.CurryPrefab] = this.SelectedCurries;

                                                // When a taken portion is destroyed, a new inactive
                                                // one with the same colour goes back into the pool,
                                                // except while the application is quitting.
                                                curry.OnDestroyAsObservable().Subscribe(_ =>
                                                {
                                                    if (EcsApplication.IsQuitting)
                                                    {
                                                        return;
                                                    }

                                                    var curryObject = base.PrefabFactory.Instantiate(this.CurryPrefab, base.transform);

                                                    curryObject.GetComponent<SauceMushComponent>().Color.Value = sauceMushComponent.Color.Value;

                                                    curryObject.SetActive(false);

                                                    this.Pool[this.CurryPrefab].Add(curryObject);
                                                }).AddTo(base.Disposer, this.CurryDisposer);

                                                // Announces each portion placed on the plate.
                                                base.EventSystem.Publish(new WokCurryAddRecord(curry));
                                            }
                                        }
                                    }
                                }
                                else if (state == WokState.AddedCondiments)
                                {
                                    // Only active portions are given condiments; their earlier
                                    // condiment lists are cleared first.
                                    var curries = this.WokCurryEntities.Entities.Select(entity => entity.GetComponent<SauceMushComponent>()).
                                         Where(c => c.gameObject.activeInHierarchy);

                                    curries.ForEachRun(c =>
                                          {
                                              c.Condiments.Clear();
                                              c.CondimentPositions.Clear();
                                              c.CondimentRotations.Clear();
                                              c.CondimentLocalScales.Clear();
                                          });

                                    // Assigns each particle system under the wok mouth to the
                                    // nearest active portion, recording its local position,
                                    // rotation and scale so it can be put back later.
                                    wokPanMouthComponent.GetComponentsInChildren<ParticleSystem>()
                                        .Select(ps => ps.transform).
                                        ForEachRun(t =>
                                        {
                                            var nearest = curries.OrderBy(c => Vector3.Distance(c.transform.position, t.position)).FirstOrDefault();

                                            if (nearest != null)
                                            {
                                                nearest.Condiments.Add(t);
                                                nearest.CondimentPositions.Add(t.localPosition);
                                                nearest.CondimentRotations.Add(t.localRotation);
                                                nearest.CondimentLocalScales.Add(t.localScale);
                                            }
                                        });
                                }
                            }).AddTo(base.Disposer, wokPanMouthComponent.Disposer, deformableSauce.Disposer);

                        // Each portion added after this curry reacts to selection, and to being
                        // disabled, only while the wok state is AddedCondiments; a disable counts
                        // as a selection (true).
                        this.WokCurryEntities.OnAdd().Subscribe(wokCurryEntity =>
                        {
                            var mushComponent = wokCurryEntity.GetComponent<SauceMushComponent>();

                            var animator = wokCurryEntity.GetComponent<Animator>();
                            
                            var meshRenderer = mushComponent.Selected.GetComponent<SkinnedMeshRenderer>();

                            // Selection changes are dropped while the portion is inactive, but the
                            // disable signal is merged in after that filter, so it still arrives.
                            mushComponent.IsSelected.DistinctUntilChanged().Where(_ => mushComponent.gameObject.activeInHierarchy).
                            Merge(mushComponent.OnDisableAsObservable().Select(_ => true)).Where(_ => wokPanMouthComponent.State.Value == WokState.AddedCondiments).
                            Subscribe(b =>
                            {
                                // The plate centre in the curry's local space splits the curry
                                // mesh into the four quadrants used by the identity test.
                                var localPlaePos = curryComponent.transform.InverseTransformPoint(plateComponent.transform.position);

                                var vertices = mesh.vertices;

                                for (int i = 0; i < vertices.Length; i++)
                                {
                                    // Identity 0 keeps vertices with x and z at or below the plate
                                    // centre, 1 has x at or above and z at or below, 2 has x at or
                                    // below and z at or above, and 3 has both at or above. Each
                                    // test allows a 0.001 tolerance.
                                    if ((mushComponent.Identity == 0 && (localPlaePos.x - vertices[i].x >= -0.001f && localPlaePos.z - vertices[i].z >= -0.001f))
                                        || (mushComponent.Identity == 1 && (localPlaePos.x - vertices[i].x <= 0.001f && localPlaePos.z - vertices[i].z >= -0.001f)) ||
                                        (mushComponent.Identity == 2 && (localPlaePos.x - vertices[i].x >= -0.001f && localPlaePos.z - vertices[i].z <= 0.001f)) ||
                                        (mushComponent.Identity == 3 && (localPlaePos.x - vertices[i].x <= 0.001f && localPlaePos.z - vertices[i].z <= 0.001f)))
                                    {
                                        // A selected quadrant takes the plate shape scaled by 1.6
                                        // and lifted by 0.001; a deselected one takes the origin
                                        // mesh vertex. Either is then raised by BumpHeight.
                                        deformableSauce.CurrentMesh.vertices[i] = b ? 1.6f * this.CurryShapeOnPlate.vertices[i] + (0.001f * Vector3.up) : deformableSauce.OriginMesh.vertices[i];

                                        deformableSauce.CurrentMesh.vertices[i] += new Vector3(0.0f, deformableSauce.BumpHeight, 0f);
                                    }
                                }

                                // A portion still active that was deselected after moving more
                                // than 0.01 from its entry position gets its mesh, condiments and
                                // animator updated after StaticVariables.TS_0_5 instead of at
                                // once.
                                if (!b && mushComponent.gameObject.activeInHierarchy && Vector3.Distance(mushComponent.transform.position, mushComponent.EnterPosition) > 0.010f)
                                {
                                    Observable.Timer(StaticVariables.TS_0_5).Subscribe(_ =>
                                    {
                                        mesh.vertices = deformableSauce.CurrentMesh.vertices;

                                        // Condiments are matched to their saved transforms by list
                                        // position, so the four condiment lists must stay the same
                                        // length and order.
                                        var index = 0;

                                        foreach (var t in mushComponent.Condiments)
                                        {
                                            t.SetParent(wokPanMouthComponent.transform);

                                            t.localPosition = mushComponent.CondimentPositions[index];
                                            t.rotation = mushComponent.CondimentRotations[index];
                                            t.localScale = mushComponent.CondimentLocalScales[index];

                                            index++;
                                        }

                                        animator.SetBool(AnimatorParameters.IsSelected, b);

                                    }).AddTo(base.Disposer, wokPanMouthComponent.Disposer, deformableSauce.Disposer, mushComponent.Disposer);
                                }
                                else
                                {
                                    // Every other case applies the vertices at once; the
                                    // condiments are restored only if the portion is active, and
                                    // the animator flag is set only if the animator exists, is
                                    // active and has the parameter.
                                    mesh.vertices = deformableSauce.CurrentMesh.vertices;

                                    if (mushComponent.gameObject.activeInHierarchy)
                                    {
                                        var index = 0;

                                        foreach (var t in mushComponent.Condiments)
                                        {
                                            t.SetParent(wokPanMouthComponent.transform);

                                            t.localPosition = mushComponent.CondimentPositions[index];
                                            t.rotation = mushComponent.CondimentRotations[index];
                                            t.localScale = mushComponent.CondimentLocalScales[index];

                                            index++;
                                        }
                                    }

                                    if (animator != null && animator.gameObject.activeInHierarchy && animator.HasParameter(AnimatorParameters.IsSelected))
                                    {
                                        animator.SetBool(AnimatorParameters.IsSelected, b);
                                    }
                                }

                                // When selected, every condiment jumps to a random vertex of the
                                // selected skinned mesh and faces along that vertex's normal. It
                                // is parented to whichever of the bottom or top joint is nearer,
                                // with ties going to the bottom.
                                if (b && mushComponent.gameObject.activeInHierarchy)
                                {
                                    foreach (var t in mushComponent.Condiments)
                                    {
                                        var index = UnityEngine.Random.Range(0, meshRenderer.sharedMesh.vertexCount);

                                        var randomPosition = meshRenderer.transform.TransformPoint(meshRenderer.sharedMesh.vertices[index]);

                                        var randomDirection = meshRenderer.transform.TransformDirection(meshRenderer.sharedMesh.normals[index]);

                                        t.SetParent(Vector3.Distance(randomPosition, mushComponent.BottomJoint.position) <= Vector3.Distance(randomPosition, mushComponent.TopJoint.position) ?
                                            mushComponent.BottomJoint : mushComponent.TopJoint);

                                        t.position = randomPosition;

                                        t.LookAt(t.position + randomDirection);

                                        t.localScale = Vector3.one;
                                    }
                                }
                            }).AddTo(base.Disposer, wokPanMouthComponent.Disposer, deformableSauce.Disposer, mushComponent.Disposer);
                        }).AddTo(base.Disposer, wokPanMouthComponent.Disposer, deformableSauce.Disposer, plateComponent.Disposer);                        
                    }).AddTo(base.Disposer, wokPanMouthComponent.Disposer, plateComponent.Disposer);
                    // The returned flag is not consumed; the empty Subscribe only keeps the
                    // combined stream running so the setup above executes.
                    return true; 
                }).Subscribe().AddTo(base.Disposer);
    }
}
