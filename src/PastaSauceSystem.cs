/*
 * Runs the sauce stage of the pasta recipe. Once a pasta entity and a plate whose name starts with
 * "Plate" have both appeared, it moves the pasta onto the plate and sets up reactive subscriptions
 * for each sauce, pour and sauce-mush entity added afterwards. The sauce fill percentage drives
 * three things: the pasta collider height, the tint of plate items and the pasta's advance to
 * AddedSauces. Pasta state changes switch sauce visibility, bubbling and physics layer, draw
 * pooled sauce copies into the plate quadrants and hand particle condiments to the nearest mush,
 * while selecting or releasing a mush reshapes its quadrant of the sauce mesh. A pool of inactive
 * sauce copies keyed by SaucePrefab is built when a pasta recipe starts and torn down when a
 * non-pasta recipe starts or when the camera settles idle on the cleaning target.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

/// <summary>
/// SaucePrefab and SauceShapeOnPlate are read without null checks in the pasta-state and mush
/// handlers, and a Dictionary lookup with a null key throws, so both must be assigned for those
/// paths. PlatePosition left unset puts the pasta at the plate's origin.
/// </summary>
public class PastaSauceSystem : SystemBehaviour
{
    #region fields
    /// <summary>
    /// Local position the pasta gets after it is parented to the plate. It is applied together with
    /// PastaScale each time a sauce entity is added for the current pasta and plate pairing.
    /// </summary>
    public Vector3 PlatePosition;
    /// <summary>
    /// The only key ever used in Pool. It is instantiated MaxCount times when the pool is built and
    /// once more for each drawn copy that is destroyed.
    /// </summary>
    public GameObject SaucePrefab;
    /// <summary>
    /// Number of copies created for a fresh pool and number of draw attempts on each switch to
    /// AddedSauces. The attempt index 0 to 3 picks a plate quadrant and becomes the mush Identity
    /// used by the vertex test.
    /// </summary>
    private const int MaxCount = 4;
    /// <summary>
    /// Maps a prefab to its spare, not-yet-drawn copies. Drawn copies are removed and refills are
    /// appended, so the list holds spares plus references to any copy destroyed while pooled, which
    /// the draw loop prunes.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Cache from plate item to its ColorComponent, so tint passes can skip GetComponent. It is
    /// cleared together with Pool.
    /// </summary>
    private Dictionary<GameObject, ColorComponent> ColorTable = new Dictionary<GameObject, ColorComponent>();
    /// <summary>
    /// Holds the placement and refill subscriptions of drawn sauces. It is cleared at every recipe
    /// start and at cleaning, which disposes those handlers before the pool is torn down.
    /// </summary>
    private CompositeDisposable SauceDisposer = new CompositeDisposable();
    /// <summary>
    /// Not an owned list. TryGetValue in the draw loop overwrites it with the pool's own list for
    /// SaucePrefab, or null when there is no entry, so removing from it edits the pool directly.
    /// </summary>
    private List<GameObject> SelectedSauces = new List<GameObject>();
    /// <summary>
    /// Scratch list for null entries found ahead of the first usable sauce. It is filled during the
    /// foreach and applied after it, because a List cannot be modified while it is being
    /// enumerated.
    /// </summary>
    private List<GameObject> RemoveSauces = new List<GameObject>();
    /// <summary>
    /// Minimum seconds between two tint passes; fill values of exactly 0 or 1 bypass it.
    /// </summary>
    private float WaitTime = 1;
    /// <summary>
    /// Time.time of the last tint pass. It is a single field shared by every sauce subscription, so
    /// all sauces throttle one another.
    /// </summary>
    private float LastTime = 0;
    /// <summary>
    /// Local scale the pasta gets under the plate, so its size is set relative to the plate's
    /// transform.
    /// </summary>
    private Vector3 PastaScale = new Vector3(0.625f, 0.625f, 0.625f);
    /// <summary>
    /// Tint written back to plate items when the sauce fill returns to 0: mid grey with full alpha.
    /// </summary>
    private readonly Color OverlayColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    /// <summary>
    /// Target shape for a selected mush quadrant. Its vertices are read by the same index as the
    /// sauce mesh, so it needs at least as many vertices as that mesh and the same vertex order.
    /// </summary>
    public Mesh SauceShapeOnPlate;

    /// <summary>
    /// Groups created in Initialize. Their OnAdd streams drive the subscriptions in OnEnable, and
    /// SauceMushEntities.Entities is also enumerated directly for colouring and condiment
    /// assignment.
    /// </summary>
    private IGroup PastaEntities, SauceEntities, PlateEntities,
                   PourSauceEntities, SauceMushEntities;

    /// <summary>
    /// Source of the camera stream and the recipe-start stream that build and tear down the pool.
    /// </summary>
    [Inject]
    private StreamSystem StreamSystem { get; set; }
    [Inject]
    private StageNavigationEntities StageNavigationEntities { get; set; }

    #endregion

    /// <summary>
    /// Creates the five groups. OnEnable dereferences every one of them, so they must exist before
    /// it runs.
    /// </summary>
    public override void Initialize(IEventSystem eventSystem,
                                    IPoolManager poolManager,
                                    GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        this.PastaEntities = CreateGroup(typeof(PastaComponent), typeof(Rigidbody));
        this.SauceEntities = CreateGroup(typeof(DeformableSauceComponent), typeof(PastaSauceComponent));
        this.PlateEntities = CreateGroup(typeof(PlateComponent));
        this.SauceMushEntities = CreateGroup(typeof(SauceMushComponent), typeof(Animator));
        this.PourSauceEntities = CreateGroup(typeof(PourPastaSauceComponent), typeof(PourComponent));
    }

    /// <summary>
    /// Wires all reactive behaviour. Nested subscriptions are created inside OnAdd handlers, so
    /// each new pairing, sauce, pour or mush adds another layer beside earlier ones instead of
    /// replacing them. Each subscription ends when the first of the disposers it was added to is
    /// disposed.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        // Teardown on the cleaning camera. Only an update whose target type is Cleaning and whose
        // state is Idle gets past the early return; any other camera update is ignored.
        this.StreamSystem.CameraStream
                         .Subscribe(cc =>
                         {

                             if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle)
                             {
                                 return;
                             }
                             // Disposing the drawn-sauce subscriptions first means no refill
                             // handler adds copies to the pool while it is being destroyed and
                             // cleared.
                             this.SauceDisposer.Clear();
                             // ToList takes a snapshot of the pooled lists, so the coroutine still
                             // holds them after Pool.Clear on the next line empties the
                             // dictionary.
                             this.StartCoroutine(Pool.Values.ToList().Destroy());
                             Pool.Clear();
                             // Cached ColorComponents belong to plate items of the finished round,
                             // so they are dropped along with the pool.
                             this.ColorTable.Clear();
                         }).AddTo(Disposer);

        // Runs on each recipe start. Null values are filtered out because the handler calls
        // GetComponent on the value.
        this.StreamSystem.RecipeStartedAndFaded.Where(e => e != null)
                                             .Subscribe(e =>
                                             {
                                                 var recipeTagComponent = e.GetComponent<RecipeTagComponent>();

                                                 // Drawn-sauce subscriptions from the previous round
                                                 // are disposed for every recipe, pasta or not.
                                                 this.SauceDisposer.Clear();

                                                 // Only a pasta recipe with an assigned prefab builds
                                                 // or resets a pool. A missing prefab skips this
                                                 // block, and the non-pasta check below is evaluated
                                                 // separately either way.
                                                 if (this.SaucePrefab != null && recipeTagComponent.RecipeName == RecipeType.Pasta)
                                                 {
                                                     // On the first pasta round, MaxCount (4) inactive
                                                     // copies are created; later rounds reuse the copies
                                                     // already pooled.
                                                     if (!this.Pool.ContainsKey(this.SaucePrefab))
                                                     {
                                                         // Always a new list here, since this branch only
                                                         // runs when Pool has no entry for the prefab.
                                                         var prefabs = !this.Pool.ContainsKey(this.SaucePrefab) ? new List<GameObject>() : this.Pool[this.SaucePrefab];
                                                         for (var i = 0; i < MaxCount; ++i)
                                                         {
                                                             // Copies stay parented to this system's transform
                                                             // until drawn; the placement handler then moves them
                                                             // under the plate.
                                                             var sauce = PrefabFactory.Instantiate(this.SaucePrefab, this.transform, true);
                                                             sauce.name = this.SaucePrefab.name + "(Pasta)";
                                                             // Kept inactive so the OnEnable trigger used for
                                                             // placement fires only when the draw loop activates
                                                             // a copy.
                                                             sauce.SetActive(false);
                                                             prefabs.Add(sauce);
                                                         }
                                                         this.Pool.Add(this.SaucePrefab, prefabs);
                                                     }
                                                     else
                                                     {
                                                         // A repeated pasta round hides each surviving spare.
                                                         // Copies destroyed since then compare equal to null
                                                         // under Unity's object equality and are skipped.
                                                         foreach (var sauce in this.Pool[this.SaucePrefab])
                                                         {
                                                             if (sauce != null)
                                                                 sauce.SetActive(false);
                                                         }
                                                     }
                                                 }
                                                 // Any other recipe destroys the pool in the same
                                                 // order as the cleaning path: snapshot, destroy
                                                 // coroutine, clear.
                                                 if (recipeTagComponent.RecipeName != RecipeType.Pasta)
                                                 {
                                                     this.StartCoroutine(Pool.Values.ToList().Destroy());
                                                     Pool.Clear();
                                                     this.ColorTable.Clear();
                                                 }
                                             }).AddTo(Disposer);

        // CombineLatest calls the selector for each new pasta paired with the latest plate, and
        // for each new plate paired with the latest pasta, once both sides have emitted. The plate
        // side passes only plates whose GameObject name starts with "Plate". The selector is used
        // for its side effect of building the per-pairing pipeline.
        this.PastaEntities.OnAdd()
                          .CombineLatest(this.PlateEntities.OnAdd()
                                                           .Select(entity => entity.GetComponent<PlateComponent>())
                                                           .Where(plateComponent => plateComponent.name.StartsWith("Plate"))
                                       , (pastaEntity, plateComponent) =>
                                       {
                                           // The absorber under Container/Absorb tracks the items
                                           // on the plate. It is used here for collision ignoring
                                           // and for the tint pass.
                                           var plateAbsorb = plateComponent.transform.Find("Container/Absorb").GetComponent<AbsorbComponent>();
                                           var pastaComponent = pastaEntity.GetComponent<PastaComponent>();

                                           // The collider centre and size are captured once per
                                           // pairing, before any resizing, so each fill update
                                           // scales from the original box instead of compounding
                                           // on the previous one.
                                           var originPastaLocalCenter = pastaComponent.Collider.center;
                                           var originPastaLocalSize = pastaComponent.Collider.size;

                                           // Everything below runs once for each sauce entity
                                           // added to the group, with this pairing's pasta, plate
                                           // and absorber captured.
                                           this.SauceEntities.OnAdd()
                                                             .Subscribe(sauceEntity =>
                                                             {
                                                                 var deformableSauce = sauceEntity.GetComponent<DeformableSauceComponent>();
                                                                 // Renderer.material gives this renderer its own
                                                                 // material instance, so bubble values set later
                                                                 // affect only this sauce.
                                                                 var sauceMaterial = sauceEntity.GetComponent<MeshRenderer>().material;
                                                                 var sauceComponent = sauceEntity.GetComponent<PastaSauceComponent>();
                                                                 var sauceLocalCollider = sauceComponent.GetComponent<Collider>();
                                                                 // MeshFilter.mesh likewise gives this filter its own
                                                                 // mesh instance; the mush handler writes vertices
                                                                 // back into it.
                                                                 var sauceMesh = sauceEntity.GetComponent<MeshFilter>().mesh;

                                                                 // The original bubble values are saved so
                                                                 // MoveToPlate can restore them after other states
                                                                 // have set both to 0.
                                                                 var originRippleRange = sauceMaterial.GetFloat(StaticVariables.BubbleRippleRange);
                                                                 var originSpeed = sauceMaterial.GetFloat(StaticVariables.BubbleSpeed);

                                                                 // SetParent keeps the world pose; scale and position
                                                                 // are then overwritten in plate space, so the pasta
                                                                 // lands at PlatePosition with PastaScale whatever
                                                                 // its earlier transform was.
                                                                 pastaComponent.transform.SetParent(plateComponent.transform);
                                                                 pastaComponent.transform.localScale = this.PastaScale;
                                                                 pastaComponent.transform.localPosition = this.PlatePosition;

                                                                 // Each pour entity recolours this sauce whenever its
                                                                 // pour starts.
                                                                 this.PourSauceEntities.OnAdd()
                                                                                       .Subscribe(pourSauceEntity =>
                                                                                       {
                                                                                           var pourSauceComponent = pourSauceEntity.GetComponent<PourPastaSauceComponent>();
                                                                                           var pourComponent = pourSauceEntity.GetComponent<PourComponent>();

                                                                                           // DistinctUntilChanged followed by the Start filter
                                                                                           // makes this fire once per transition into Start,
                                                                                           // not on every repeated Start value.
                                                                                           pourComponent.State.DistinctUntilChanged()
                                                                                                              .Where(state => state == PourState.Start)
                                                                                                              .Subscribe(_ =>
                                                                                                              {
                                                                                                                  // Only the sauce's stored colour changes here; plate
                                                                                                                  // items pick it up on the next tint pass.
                                                                                                                  sauceComponent.SauceColor = pourSauceComponent.SauceColor;

                                                                                                                  // Every mush entity currently in the group gets the
                                                                                                                  // pour's mush colour, whether it is active or not.
                                                                                                                  foreach (var sauceMushComponent in this.SauceMushEntities.Entities.Select(e => e.GetComponent<SauceMushComponent>()))
                                                                                                                  {
                                                                                                                      sauceMushComponent.Color.Value = pourSauceComponent.MushColor;
                                                                                                                  }

                                                                                                              }).AddTo(Disposer)
                                                                                                                .AddTo(sauceComponent.Disposer)
                                                                                                                .AddTo(pourSauceComponent.Disposer);
                                                                                       }).AddTo(Disposer)
                                                                                         .AddTo(sauceComponent.Disposer);

                                                                 // Collisions are only ignored when both the absorber
                                                                 // and its interaction area exist; without them the
                                                                 // sauce collider keeps colliding normally.
                                                                 if (plateAbsorb != null && plateAbsorb.InteractionArea.Value != null)
                                                                 {
                                                                     // The sauce collider stops colliding with the
                                                                     // plate's interaction area.
                                                                     Physics.IgnoreCollision(plateAbsorb.InteractionArea.Value.GetComponent<Collider>(),
                                                                                             sauceLocalCollider,
                                                                                             true);

                                                                     // ObserveAdd reports only items added after this
                                                                     // subscription, so items already on the plate are
                                                                     // not exempted by this stream.
                                                                     plateAbsorb.Items.ObserveAdd()
                                                                                      .Subscribe(item =>
                                                                                      {
                                                                                          // Gathers MeshColliders and BoxColliders from the
                                                                                          // whole item hierarchy. Other collider types, such
                                                                                          // as spheres or capsules, keep colliding with the
                                                                                          // sauce.
                                                                                          var itemCollidersLists = item.Value.GetComponentsInChildren<MeshCollider>()
                                                                                                                             .Select(col => (Collider)col)
                                                                                                                             .ToList();
                                                                                          itemCollidersLists.AddRange(item.Value.GetComponentsInChildren<BoxCollider>().Select(col => (Collider)col));

                                                                                          foreach (var itemCollider in itemCollidersLists)
                                                                                              Physics.IgnoreCollision(itemCollider,
                                                                                                                      sauceLocalCollider,
                                                                                                                      true);
                                                                                      }).AddTo(Disposer)
                                                                                      .AddTo(sauceComponent.Disposer)
                                                                                      .AddTo(plateAbsorb.Disposer);
                                                                 }

                                                                 //醬汁比例改變
                                                                 deformableSauce.CurrentPercentage.DistinctUntilChanged()
                                                                                                  .Subscribe(p =>
                                                                                                  {
                                                                                                      // Resizes the pasta collider with the fill p. The
                                                                                                      // height becomes p times the original and the centre
                                                                                                      // rises by half of that, so the bottom stays at the
                                                                                                      // original centre. Example: centre y 0 and height
                                                                                                      // 0.2 at p 0.5 give height 0.1 and centre 0.05,
                                                                                                      // spanning 0 to 0.1.
                                                                                                      pastaComponent.Collider.center = new Vector3(originPastaLocalCenter.x,
                                                                                                                                                    originPastaLocalCenter.y + p * 0.5f * originPastaLocalSize.y,
                                                                                                                                                    originPastaLocalCenter.z);
                                                                                                      pastaComponent.Collider.size = new Vector3(originPastaLocalSize.x,
                                                                                                                                                 p * originPastaLocalSize.y,
                                                                                                                                                 originPastaLocalSize.z);
                                                                                                      // Advances the pasta only out of MoveToPlate, and
                                                                                                      // only once p is strictly greater than
                                                                                                      // CompletePercentage; other states are left
                                                                                                      // unchanged here.
                                                                                                      if (p > sauceComponent.CompletePercentage &&
                                                                                                          pastaComponent.State.Value == PastaState.MoveToPlate)
                                                                                                      {
                                                                                                          pastaComponent.State.Value = PastaState.AddedSauces;
                                                                                                      }
                                                                                                  }).AddTo(Disposer)
                                                                                                    .AddTo(deformableSauce.Disposer)
                                                                                                    .AddTo(sauceComponent.Disposer);

                                                                 //醬汁顏色
                                                                 deformableSauce.CurrentPercentage.DistinctUntilChanged()
                                                                                                  .Subscribe(p =>
                                                                                                  {
                                                                                                      // Throttled tint pass. A fill of exactly 0 or 1
                                                                                                      // always runs it; other values run only once
                                                                                                      // WaitTime has passed since the last pass by any
                                                                                                      // sauce. Example: with the last pass at 3.2 s, a
                                                                                                      // change at 3.9 s is skipped and a change at 4.3 s
                                                                                                      // runs, since 4.3 > 4.2.
                                                                                                      if (p == 0 || p == 1 || Time.time > this.LastTime + this.WaitTime)
                                                                                                      {
                                                                                                          // Tints every item on the plate at that moment,
                                                                                                          // including items added before this subscription was
                                                                                                          // made.
                                                                                                          foreach (var childeItem in plateAbsorb.Items)
                                                                                                          {
                                                                                                              ColorComponent colorComponent = null;

                                                                                                              // The cache is tried first. A missing entry or a
                                                                                                              // null cached value falls back to GetComponent, and
                                                                                                              // items without a ColorComponent are skipped and
                                                                                                              // never cached.
                                                                                                              if (this.ColorTable.ContainsKey(childeItem))
                                                                                                              {
                                                                                                                  colorComponent = this.ColorTable[childeItem];
                                                                                                              }
                                                                                                              if (colorComponent == null)
                                                                                                              {
                                                                                                                  colorComponent = childeItem.GetComponent<ColorComponent>();
                                                                                                              }
                                                                                                              if (colorComponent != null)
                                                                                                              {
                                                                                                                  if (p > 0)
                                                                                                                  {
                                                                                                                      // Blends from the item's current overlay rather than
                                                                                                                      // a fixed base, so repeated passes compound. Example
                                                                                                                      // for one channel: current 0.5 and sauce 1.0 at p
                                                                                                                      // 0.5 give 0.75; a later pass at p 0.6 gives 0.75 +
                                                                                                                      // 0.6 × 0.25 = 0.9.
                                                                                                                      colorComponent.OverlayColor.Value = Color.Lerp(colorComponent.OverlayColor.Value, sauceComponent.SauceColor, p);
                                                                                                                  }
                                                                                                                  else
                                                                                                                  {
                                                                                                                      // At p 0 the overlay is reset to the grey
                                                                                                                      // OverlayColor instead of being blended.
                                                                                                                      colorComponent.OverlayColor.Value = this.OverlayColor;
                                                                                                                  }

                                                                                                                  // Stores the component in the cache, adding an entry
                                                                                                                  // the first time an item is seen.
                                                                                                                  if (this.ColorTable.ContainsKey(childeItem))
                                                                                                                  {
                                                                                                                      this.ColorTable[childeItem] = colorComponent;
                                                                                                                  }
                                                                                                                  else
                                                                                                                  {
                                                                                                                      this.ColorTable.Add(childeItem, colorComponent);
                                                                                                                  }
                                                                                                              }
                                                                                                          }
                                                                                                          // LastTime moves only when a pass actually ran, so
                                                                                                          // skipped changes do not push the next allowed pass
                                                                                                          // further out.
                                                                                                          this.LastTime = Time.time;
                                                                                                      }
                                                                                                  }).AddTo(Disposer)
                                                                                                    .AddTo(deformableSauce.Disposer)
                                                                                                    .AddTo(sauceComponent.Disposer);

                                                                 // Pasta state drives sauce state, bubbling,
                                                                 // visibility, physics layer, sauce drawing and
                                                                 // condiment assignment. DistinctUntilChanged stops a
                                                                 // repeated state from re-running these steps.
                                                                 pastaComponent.State.DistinctUntilChanged()
                                                                                  .Subscribe(state =>
                                                                                  {
                                                                                      // States ordered below AddedSauces by the enum's
                                                                                      // underlying values reset the sauce to Origin and
                                                                                      // unparent everything under the sauce transform.
                                                                                      // From AddedSauces on, a fill at or above
                                                                                      // CompletePercentage marks it Completed; this test
                                                                                      // uses >=, while the advance out of MoveToPlate uses
                                                                                      // >.
                                                                                      if (state < PastaState.AddedSauces)
                                                                                      {
                                                                                          deformableSauce.State.Value = SauceState.Origin;
                                                                                          sauceComponent.transform.DetachChildren();
                                                                                      }
                                                                                      else if (deformableSauce.CurrentPercentage.Value >= sauceComponent.CompletePercentage)
                                                                                      {
                                                                                          deformableSauce.State.Value = SauceState.Completed;
                                                                                      }

                                                                                      // Bubbling runs only in MoveToPlate, with the saved
                                                                                      // values; every other state sets ripple range and
                                                                                      // speed to 0.
                                                                                      if (state == PastaState.MoveToPlate)
                                                                                      {
                                                                                          sauceMaterial.SetFloat(StaticVariables.BubbleRippleRange, originRippleRange);
                                                                                          sauceMaterial.SetFloat(StaticVariables.BubbleSpeed, originSpeed);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          sauceMaterial.SetFloat(StaticVariables.BubbleRippleRange, 0);
                                                                                          sauceMaterial.SetFloat(StaticVariables.BubbleSpeed, 0);
                                                                                      }

                                                                                      // Raw and MoveToPlate hide the sauce, reset it to
                                                                                      // Origin and put the pasta on the ignore-physics
                                                                                      // layer. Every other state shows the sauce and moves
                                                                                      // the pasta to the sauce layer.
                                                                                      if (state == PastaState.Raw || state == PastaState.MoveToPlate)
                                                                                      {
                                                                                          pastaComponent.gameObject.layer = LayerUtilities.IgnorePhysicsLayer;
                                                                                          deformableSauce.State.Value = SauceState.Origin;
                                                                                          sauceComponent.gameObject.SetActive(false);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          pastaComponent.gameObject.layer = LayerUtilities.SauceLayer;
                                                                                          sauceComponent.gameObject.SetActive(true);
                                                                                      }

                                                                                      //draw sauces
                                                                                      //及時取用物件池，避免每次reset時被取走
                                                                                      if (state == PastaState.AddedSauces)
                                                                                      {
                                                                                          // Makes up to MaxCount (4) draw attempts, one per
                                                                                          // plate quadrant. An attempt that finds no usable
                                                                                          // pooled copy leaves its quadrant empty; the loop
                                                                                          // does not retry it.
                                                                                          for (var count = 0; count < MaxCount; ++count)
                                                                                          {
                                                                                              GameObject sauce = null;
                                                                                              // Fetches the pool's list by reference into
                                                                                              // SelectedSauces; when there is no entry, the
                                                                                              // attempt does nothing.
                                                                                              if (this.Pool.TryGetValue(this.SaucePrefab, out this.SelectedSauces))
                                                                                              {
                                                                                                  // Takes the first entry that is not null under
                                                                                                  // Unity's equality. Destroyed entries ahead of it
                                                                                                  // are queued in RemoveSauces instead of being
                                                                                                  // removed inside the foreach.
                                                                                                  foreach (var element in this.SelectedSauces)
                                                                                                  {
                                                                                                      if (element != null)
                                                                                                      {
                                                                                                          sauce = element;
                                                                                                          break;
                                                                                                      }
                                                                                                      this.RemoveSauces.Add(element);
                                                                                                  }

                                                                                                  // Prunes the queued dead entries from the pool list
                                                                                                  // itself.
                                                                                                  foreach (var element in this.RemoveSauces)
                                                                                                  {
                                                                                                      this.SelectedSauces.Remove(element);
                                                                                                  }

                                                                                                  // Emptied so the next attempt starts without stale
                                                                                                  // entries.
                                                                                                  this.RemoveSauces.Clear();

                                                                                                  if (sauce != null)
                                                                                                  {
                                                                                                      // Captured for the refill handler, which copies this
                                                                                                      // mush's colour onto the replacement.
                                                                                                      var mushComponent = sauce.GetComponent<SauceMushComponent>();

                                                                                                      // Placement waits for OnEnable so the collider's
                                                                                                      // bounds are read while the sauce is active. The
                                                                                                      // lambda reads the shared for-loop variable count,
                                                                                                      // which holds this attempt's value only because
                                                                                                      // SetActive(true) below raises OnEnable before the
                                                                                                      // loop moves on, when the sauce becomes active in
                                                                                                      // the hierarchy.
                                                                                                      sauce.OnEnableAsObservable().FirstOrDefault()
                                                                                                                                  .Subscribe(_ =>
                                                                                                                                  {
                                                                                                                                      // Reparents to the plate at unit local scale, so the
                                                                                                                                      // bounds extents read next describe the sauce at
                                                                                                                                      // that scale.
                                                                                                                                      sauce.transform.SetParent(plateComponent.transform);
                                                                                                                                      sauce.transform.localScale = Vector3.one;

                                                                                                                                      var localCollider = sauce.GetComponent<Collider>();
                                                                                                                                      var localEx = localCollider.bounds.extents;
                                                                                                                                      // Offsets from the plate centre in world axes, using
                                                                                                                                      // one extent per axis and choosing the quadrant from
                                                                                                                                      // count: 0 goes to (-x, -z), 1 to (+x, -z), 2 to
                                                                                                                                      // (-x, +z) and 3 to (+x, +z), always raised by the y
                                                                                                                                      // extent. Example: extents (0.1, 0.02, 0.1) with
                                                                                                                                      // count 2 give plate position + (-0.1, 0.02, 0.1).
                                                                                                                                      sauce.transform.position = plateComponent.transform.position
                                                                                                                                                               + new Vector3(((count % 2 != 0) ? 1 : -1) * localEx.x,
                                                                                                                                                                             localEx.y,
                                                                                                                                                                             ((count >= 2) ? 1 : -1) * localEx.z);
                                                                                                                                      // Identity records the quadrant; the mush handler
                                                                                                                                      // uses it to choose which sauce-mesh vertices this
                                                                                                                                      // mush reshapes.
                                                                                                                                      mushComponent.Identity = count;
                                                                                                                                  }).AddTo(Disposer)
                                                                                                                                    .AddTo(this.SauceDisposer);

                                                                                                      // Activation raises OnEnable, which runs the
                                                                                                      // placement above.
                                                                                                      sauce.SetActive(true);
                                                                                                      // Removing the drawn copy leaves only spares in the
                                                                                                      // pool. The reassignment on the next line stores the
                                                                                                      // same list reference back, so the entry is
                                                                                                      // unchanged.
                                                                                                      this.SelectedSauces.Remove(sauce);
                                                                                                      this.Pool[this.SaucePrefab] = this.SelectedSauces;

                                                                                                      //補貨
                                                                                                      sauce.OnDestroyAsObservable().Subscribe(_ =>
                                                                                                      {
                                                                                                          // Refill on destruction: each destroyed drawn copy
                                                                                                          // adds one new inactive copy to the pool, except
                                                                                                          // while the application is quitting.
                                                                                                          if (EcsApplication.IsQuitting)
                                                                                                          {
                                                                                                              return;
                                                                                                          }
                                                                                                          // Created under this system's transform and kept
                                                                                                          // inactive, matching the original pool copies.
                                                                                                          var newSauce = PrefabFactory.Instantiate(this.SaucePrefab, this.transform, true);
                                                                                                          // The replacement inherits the destroyed copy's mush
                                                                                                          // colour, so a colour from an earlier pour carries
                                                                                                          // over to later draws.
                                                                                                          newSauce.GetComponent<SauceMushComponent>().Color.Value = mushComponent.Color.Value;
                                                                                                          newSauce.SetActive(false);
                                                                                                          // Appended to the current pool list. This handler is
                                                                                                          // disposed with SauceDisposer, so it only runs for
                                                                                                          // sauces drawn since the last recipe start or
                                                                                                          // cleaning.
                                                                                                          this.Pool[this.SaucePrefab].Add(newSauce);
                                                                                                      }).AddTo(Disposer)
                                                                                                        .AddTo(this.SauceDisposer);

                                                                                                      // Publishes one record per drawn sauce through the
                                                                                                      // event system.
                                                                                                      this.EventSystem.Publish<PastaSauceAddRecord>(new PastaSauceAddRecord(sauce));
                                                                                                  }
                                                                                              }
                                                                                          }
                                                                                      }
                                                                                      //draw condiments
                                                                                      else if (state == PastaState.AddedCondiments)
                                                                                      {
                                                                                          // Keeps active mush components only. The query is
                                                                                          // deferred, so it is evaluated again every time it
                                                                                          // is enumerated below, including once per particle
                                                                                          // in the nearest-mush search.
                                                                                          var sauces = this.SauceMushEntities.Entities.Select(entity => entity.GetComponent<SauceMushComponent>())
                                                                                                                              .Where(c => c.gameObject.activeInHierarchy);

                                                                                          // Empties the four parallel condiment lists of every
                                                                                          // active mush before reassigning. The loop below
                                                                                          // adds to all four together, which keeps them
                                                                                          // index-aligned.
                                                                                          sauces.ForEachRun(j =>
                                                                                          {
                                                                                              j.Condiments.Clear();
                                                                                              j.CondimentPositions.Clear();
                                                                                              j.CondimentRotations.Clear();
                                                                                              j.CondimentLocalScales.Clear();
                                                                                          });

                                                                                          //particles
                                                                                          pastaComponent.transform.GetComponentsInChildren<ParticleSystem>()
                                                                                                               .Select(ps => ps.transform)
                                                                                                               .ForEachRun(t =>
                                                                                                               {
                                                                                                                   // OrderBy is stable, so on equal distances the mush
                                                                                                                   // that comes first in the group wins. First requires
                                                                                                                   // at least one active mush.
                                                                                                                   var j = sauces.OrderBy(c => Vector3.Distance(c.transform.position, t.position)).First();
                                                                                                                   j.Condiments.Add(t);
                                                                                                                   j.CondimentPositions.Add(t.localPosition);
                                                                                                                   j.CondimentRotations.Add(t.localRotation);
                                                                                                                   j.CondimentLocalScales.Add(t.localScale);
                                                                                                               });
                                                                                      }
                                                                                  }).AddTo(Disposer)
                                                                                    .AddTo(pastaComponent.Disposer)
                                                                                    .AddTo(deformableSauce.Disposer);

                                                                 // Runs for each mush entity added to the group and
                                                                 // reacts to its selection flag while the pasta is in
                                                                 // AddedCondiments.
                                                                 this.SauceMushEntities.OnAdd()
                                                                                       .Subscribe(mushEntity =>
                                                                                       {
                                                                                           var mushComponent = mushEntity.GetComponent<SauceMushComponent>();
                                                                                           var animator = mushEntity.GetComponent<Animator>();
                                                                                           // The selected-state mesh of the mush; while the
                                                                                           // mush is selected, condiments are attached to
                                                                                           // random vertices of this mesh.
                                                                                           var meshRenderer = mushComponent.Selected.GetComponent<SkinnedMeshRenderer>();

                                                                                           // Selection changes count only while the mush is
                                                                                           // active, and a disable of the mush is merged in as
                                                                                           // a true value. Both kinds of event pass only while
                                                                                           // the pasta is in AddedCondiments.
                                                                                           mushComponent.IsSelected.DistinctUntilChanged()
                                                                                                                   .Where(_ => mushComponent.gameObject.activeInHierarchy)
                                                                                                                   .Merge(mushComponent.OnDisableAsObservable().Select(_ => true))
                                                                                                                   .Where(_ => pastaComponent.State.Value == PastaState.AddedCondiments)
                                                                                                                   .Subscribe(b =>
                                                                                                                   {
                                                                                                                       // Plate centre in the sauce's local space; it is the
                                                                                                                       // dividing point for the quadrant test below.
                                                                                                                       var localCollider = sauceComponent.transform.InverseTransformPoint(plateComponent.transform.position);
                                                                                                                       var vertices = sauceMesh.vertices;
                                                                                                                       for (var i = 0; i < vertices.Length; ++i)
                                                                                                                       {
                                                                                                                           // Selects this mush's quadrant with a 0.001
                                                                                                                           // tolerance, so vertices on a dividing line belong
                                                                                                                           // to both neighbours. Identity 0 takes low x and low
                                                                                                                           // z, 1 takes high x and low z, 2 takes low x and
                                                                                                                           // high z, and 3 takes high x and high z. Because &&
                                                                                                                           // binds tighter than ||, the Completed test applies
                                                                                                                           // only to the Identity 0 clause.
                                                                                                                           if (deformableSauce.State.Value == SauceState.Completed &&
                                                                                                                               mushComponent.Identity == 0 &&
                                                                                                                               localCollider.x - vertices[i].x >= -0.001f &&
                                                                                                                               localCollider.z - vertices[i].z >= -0.001f ||
                                                                                                                               (mushComponent.Identity == 1 &&
                                                                                                                                localCollider.x - vertices[i].x <= 0.001f &&
                                                                                                                                localCollider.z - vertices[i].z >= -0.001f) ||
                                                                                                                               (mushComponent.Identity == 2 &&
                                                                                                                                localCollider.x - vertices[i].x >= -0.001f &&
                                                                                                                                localCollider.z - vertices[i].z <= 0.001f) ||
                                                                                                                               (mushComponent.Identity == 3 &&
                                                                                                                                localCollider.x - vertices[i].x <= 0.001f &&
                                                                                                                                localCollider.z - vertices[i].z <= 0.001f))
                                                                                                                           {
                                                                                                                               // A selected quadrant takes the plate shape scaled
                                                                                                                               // by 1.6 and lifted 0.001; a released quadrant takes
                                                                                                                               // the original vertex. BumpHeight is then added to
                                                                                                                               // both. Example: a plate-shape vertex (0.1, 0, 0.1)
                                                                                                                               // becomes (0.16, 0.001 + BumpHeight, 0.16).
                                                                                                                               deformableSauce.CurrentMesh.vertices[i] = b ? 1.6f * this.SauceShapeOnPlate.vertices[i] + 0.001f * Vector3.up
                                                                                                                                                                           : deformableSauce.OriginMesh.vertices[i];
                                                                                                                               deformableSauce.CurrentMesh.vertices[i] += new Vector3(0, deformableSauce.BumpHeight, 0);
                                                                                                                           }
                                                                                                                       }

                                                                                                                       // A release of a mush that has moved more than 0.01
                                                                                                                       // from EnterPosition is applied after the
                                                                                                                       // StaticVariables.TS_0_5 timer; every other event is
                                                                                                                       // applied immediately in the else branch.
                                                                                                                       if (!b && mushComponent.gameObject.activeInHierarchy &&
                                                                                                                           Vector3.Distance(mushComponent.transform.position, mushComponent.EnterPosition) > 0.01f)
                                                                                                                       {

                                                                                                                           Observable.Timer(StaticVariables.TS_0_5)
                                                                                                                                     .Subscribe(_ =>
                                                                                                                                     {
                                                                                                                                         // Copies the accumulated vertices into the sauce's
                                                                                                                                         // mesh instance, then puts every condiment back on
                                                                                                                                         // the pasta with its recorded pose, reading the
                                                                                                                                         // parallel lists in step with Condiments.
                                                                                                                                         sauceMesh.vertices = deformableSauce.CurrentMesh.vertices;
                                                                                                                                         var i = 0;
                                                                                                                                         foreach (var condiment in mushComponent.Condiments)
                                                                                                                                         {
                                                                                                                                             condiment.SetParent(pastaComponent.transform);
                                                                                                                                             condiment.localPosition = mushComponent.CondimentPositions[i];
                                                                                                                                             condiment.rotation = mushComponent.CondimentRotations[i];
                                                                                                                                             condiment.localScale = mushComponent.CondimentLocalScales[i];
                                                                                                                                             ++i;
                                                                                                                                         }
                                                                                                                                         // b is false on this path, so IsSelected ends up
                                                                                                                                         // false whatever the sauce state is.
                                                                                                                                         animator.SetBool(AnimatorParameters.IsSelected,
                                                                                                                                                          deformableSauce.State.Value == SauceState.Completed ?
                                                                                                                                                          b : false);
                                                                                                                                     }).AddTo(Disposer)
                                                                                                                                       .AddTo(pastaComponent.Disposer)
                                                                                                                                       .AddTo(deformableSauce.Disposer)
                                                                                                                                       .AddTo(mushComponent.Disposer);
                                                                                                                       }
                                                                                                                       else
                                                                                                                       {
                                                                                                                           // The immediate path covers selections, disables and
                                                                                                                           // releases without movement.
                                                                                                                           sauceMesh.vertices = deformableSauce.CurrentMesh.vertices;
                                                                                                                           // Condiments return to the pasta only if the mush is
                                                                                                                           // still active in the hierarchy.
                                                                                                                           if (mushComponent.gameObject.activeInHierarchy)
                                                                                                                           {
                                                                                                                               var i = 0;
                                                                                                                               foreach (var condiment in mushComponent.Condiments)
                                                                                                                               {
                                                                                                                                   condiment.SetParent(pastaComponent.transform);
                                                                                                                                   condiment.localPosition = mushComponent.CondimentPositions[i];
                                                                                                                                   condiment.rotation = mushComponent.CondimentRotations[i];
                                                                                                                                   condiment.localScale = mushComponent.CondimentLocalScales[i];
                                                                                                                                   ++i;
                                                                                                                               }
                                                                                                                           }

                                                                                                                           // IsSelected follows b only once the sauce is
                                                                                                                           // Completed. Animators that are inactive or lack the
                                                                                                                           // parameter are left alone.
                                                                                                                           if (animator != null && animator.gameObject.activeInHierarchy &&
                                                                                                                              animator.HasParameter(AnimatorParameters.IsSelected))
                                                                                                                           {
                                                                                                                               animator.SetBool(AnimatorParameters.IsSelected,
                                                                                                                                                            deformableSauce.State.Value == SauceState.Completed ?
                                                                                                                                                            b : false);
                                                                                                                           }
                                                                                                                       }

                                                                                                                       // While selected, each condiment jumps to a random
                                                                                                                       // vertex of the selected mesh and is parented to the
                                                                                                                       // nearer of TopJoint and BottomJoint, so it follows
                                                                                                                       // that joint; a tie goes to BottomJoint.
                                                                                                                       if (b && mushComponent.gameObject.activeInHierarchy)
                                                                                                                       {
                                                                                                                           foreach (var condiment in mushComponent.Condiments)
                                                                                                                           {
                                                                                                                               // Integer Random.Range excludes its upper bound, so
                                                                                                                               // the index is always a valid vertex.
                                                                                                                               var index = UnityEngine.Random.Range(0, meshRenderer.sharedMesh.vertexCount);
                                                                                                                               // sharedMesh holds the unskinned mesh, so the vertex
                                                                                                                               // and normal come from its rest pose, converted to
                                                                                                                               // world space by the renderer's transform.
                                                                                                                               var vertex = meshRenderer.transform.TransformPoint(meshRenderer.sharedMesh.vertices[index]);
                                                                                                                               var normal = meshRenderer.transform.TransformDirection(meshRenderer.sharedMesh.normals[index]);
                                                                                                                               var joint = Vector3.Distance(vertex, mushComponent.BottomJoint.position) >
                                                                                                                                           Vector3.Distance(vertex, mushComponent.TopJoint.position) ? mushComponent.TopJoint : mushComponent.BottomJoint;
                                                                                                                               condiment.SetParent(joint);
                                                                                                                               condiment.position = vertex;
                                                                                                                               // Points the condiment's forward axis along the
                                                                                                                               // vertex normal.
                                                                                                                               condiment.LookAt(condiment.position + normal);
                                                                                                                               condiment.localScale = Vector3.one;
                                                                                                                           }
                                                                                                                       }


                                                                                                                   }).AddTo(Disposer)
                                                                                                                     .AddTo(pastaComponent.Disposer)
                                                                                                                     .AddTo(deformableSauce.Disposer)
                                                                                                                     .AddTo(mushComponent.Disposer);

                                                                                       }).AddTo(Disposer)
                                                                                         .AddTo(pastaComponent.Disposer)
                                                                                         .AddTo(deformableSauce.Disposer);
                                                             }).AddTo(Disposer)
                                                               .AddTo(pastaComponent.Disposer);
                                           // The combined value is never used; the bare Subscribe
                                           // below is what activates the CombineLatest chain.
                                           return true;
                                       }).Subscribe()
                                         .AddTo(Disposer);
    }
}
