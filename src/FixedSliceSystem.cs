/*
 * Turns pointer clicks and drags on touch areas into slicer or grater cuts on food, then shapes
 * the pieces those cuts produce. A touch is turned into a camera ray, and the first eligible food
 * hit loses one cut from its budget. The code then works out a cut plane and a local cut point,
 * publishes the slice data and splits the mesh. Each piece entity that reaches the FixedSlices
 * group gets handlers that shrink its cut budget as its volume drops and, on start, drag, undo or
 * recover events, reshape, scale and place it before publishing completion. The shared CanCut flag
 * is cleared after each cut and set again when a piece entity arrives.
 */
using System;
using System.Collections.Generic;
using AlphaECS.Unity;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;
using NobleMuffins.TurboSlicer;
using UnityEngine.EventSystems;
using AlphaECS;
using DG.Tweening;
using NobleMuffins.TurboSlicer.Guts;

/// <summary>
/// Event asking for one or more pieces to be shaped. A piece's handler reacts when its entity
/// appears in the array, and only if that piece is flagged IsSlice.
/// </summary>
public class FixedSliceStart
{
    public IEntity[] Entities;

    public FixedSliceStart(params IEntity[] entities)
    {
        Entities = entities;
    }
}

/// <summary>
/// Published for the original piece after its mesh, scale and position are set. It is also
/// published for each extra grate copy that was registered with an outside food.
/// </summary>
public class FixedSliceCompleted
{
    public IEntity Entity;

    public FixedSliceCompleted(IEntity entity)
    {
        Entity = entity;
    }
}

public class FixedSliceSystem : SystemBehaviour
{
    /// <summary>
    /// Maximum length of the ray cast from the camera to find food. The Range attribute keeps
    /// Inspector values between 0 and 100.
    /// </summary>
    [Range(0f, 100f)]
    public float Distance = 20f;

    /// <summary>
    /// Gate on touch input, shared by the two entity handlers. It is set false right after a cut is
    /// made. It is set true again when a piece entity with a view is added, or when a grate copy
    /// comes back from the ingredient cache.
    /// </summary>
    public bool CanCut = true;

    /// <summary>
    /// Components whose cut budget, shred count and thickness are rewritten in place each time the
    /// quality level is applied.
    /// </summary>
    [SerializeField]
    private List<FixedSliceableComponent> FoodPrefabs = new List<FixedSliceableComponent>();

    /// <summary>
    /// Divisor applied to DefaultCuts for each performance tier. The three lower tiers halve the
    /// cut count: DefaultCuts 7 on Low gives ceil(7 / 2) = 4 cuts, while High keeps 7.
    /// </summary>
    private static readonly Dictionary<DevicePerformance, float> SliceFactors = new Dictionary<DevicePerformance, float>
                                                                          {
                                                                                  { DevicePerformance.VeryLow, 2f },
                                                                                  { DevicePerformance.Low, 2f },
                                                                                  { DevicePerformance.Medium, 2f },
                                                                                  { DevicePerformance.High, 1f },
                                                                                  { DevicePerformance.VeryHigh, 1f },
                                                                          };
    
    /// <summary>
    /// Number of shreds one grate action produces for each tier: the original piece plus one or two
    /// copies.
    /// </summary>
    private static readonly Dictionary<DevicePerformance, int> ShredNumbers = new Dictionary<DevicePerformance,int>
                                                                          {
                                                                                  { DevicePerformance.VeryLow, 2 },
                                                                                  { DevicePerformance.Low, 2 },
                                                                                  { DevicePerformance.Medium, 2 },
                                                                                  { DevicePerformance.High, 3 },
                                                                                  { DevicePerformance.VeryHigh, 3 },
                                                                          };

    /// <summary>
    /// Buffer reused by RaycastNonAlloc so no allocation happens per touch. Any hits past the 100th
    /// are dropped.
    /// </summary>
    private RaycastHit[] raycastHits = new RaycastHit[100];
    private Camera Camera;
    /// <summary>
    /// Set from the most recent knife entity. Touch filtering reads this field, while the cut
    /// itself uses the knife captured when each interactable was added.
    /// </summary>
    private KnifeComponent KnifeComponent;

    private IGroup Cameras;
    private IGroup IngredientEntities;
    private IGroup InteractableEntities;
    private IGroup KnifeEntities;
    /// <summary>
    /// Piece entities get their shaping handlers only when they hold all four of these components.
    /// </summary>
    private IGroup FixedSlices;

    [Inject]
    private QualitySettingsSystem QualitySettingsSystem { get; set; }

    [Inject]
    private CachedIngredientsSystem CachedIngredientsSystem { get; set; }

    /// <summary>
    /// Creates the groups that OnEnable and OnDependenciesLoaded subscribe to, so this has to run
    /// before OnEnable.
    /// </summary>
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Cameras = CreateGroup(typeof(Camera), typeof(CameraComponent));
        IngredientEntities = CreateGroup(typeof(OutsideFoodComponent));
        InteractableEntities = CreateGroup(typeof(InteractableComponent), typeof(LineComponent));
        KnifeEntities = CreateGroup(typeof(KnifeComponent), typeof(StageToggle));
        FixedSlices = CreateGroup(typeof(FixedSliceableComponent), typeof(ShapeComponent), typeof(TransformDataComponent), typeof(ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Runs only once both a camera entity and a knife entity exist. It caches the latest pair
        // again whenever either group gains another entity, but sets up the handlers only once.
        var dependenciesLoaded = false;
        Cameras.OnAdd()
               .CombineLatest(KnifeEntities.OnAdd(),
                              (cameraEntity, knifeEntity) =>
                              {
                                  // Cache some variables
                                  Camera = cameraEntity.GetComponent<Camera>();
                                  KnifeComponent = knifeEntity.GetComponent<KnifeComponent>();
                                  // Do any system initialization that depends upon Camera
                                  if (!dependenciesLoaded)
                                  {
                                      dependenciesLoaded = true;
                                      OnDependenciesLoaded();
                                  }
                                  // The selector exists only for its side effects, so its return
                                  // value is discarded. The empty Subscribe keeps the chain alive
                                  // until the Disposer is disposed.
                                  return true;
                              })
               .Subscribe()
               .AddTo(Disposer);
    }

    /// <summary>
    /// Sets up three subscriptions: quality scaling for prefabs, shaping handlers for pieces, and
    /// touch handlers for interactables. The touch handler reads Camera.nearClipPlane, which is why
    /// this waits until a camera is cached.
    /// </summary>
    private void OnDependenciesLoaded()
    {
        // StartWith applies the current performance level at once, so the prefabs are configured
        // before any change is ever published.
        QualitySettingsSystem.Performance
                             .DistinctUntilChanged()
                             .StartWith(QualitySettingsSystem.Performance.Value)
                             .Subscribe(performance =>
                                        {
                                            FoodPrefabs.ForEachRun(fixedSliceable =>
                                            {
                                                // Indexing the dictionaries requires every tier
                                                // reported by the quality system to have an entry in
                                                // both tables.
                                                fixedSliceable.ShredNum = ShredNumbers[performance];
                                                // The integer cut count is divided by a float factor
                                                // and rounded up. For example, DefaultCuts 5 at
                                                // factor 2 gives 2.5, which rounds up to 3.
                                                fixedSliceable.TotalCut = Mathf.CeilToInt(fixedSliceable.DefaultCuts / SliceFactors[performance]);
                                                // The remaining budget is reset to the full total,
                                                // so every quality change refills the prefab's
                                                // budget.
                                                fixedSliceable.RemainingCut = Mathf.CeilToInt(fixedSliceable.DefaultCuts / SliceFactors[performance]);
                                                // Keeps TotalCut × Thickness equal to DefaultCuts ×
                                                // DefaultThickness, so the food is used up in fewer
                                                // but thicker cuts. For example, 0.1 × 7 / 4 =
                                                // 0.175. This depends on TotalCut having been set on
                                                // the line above.
                                                fixedSliceable.Thickness = fixedSliceable.DefaultThickness * fixedSliceable.DefaultCuts / fixedSliceable.TotalCut;
                                            });
                                        })
                             .AddTo(Disposer);
        
        FixedSlices.OnAdd()
                   .Subscribe(entity =>
                              {
                                  // Runs for every piece entity added. The local variables are
                                  // captured by the nested subscriptions below and reused on every
                                  // later event for this entity.
                                  var transformData = entity.GetComponent<TransformDataComponent>();
                                  var fixedSlice = entity.GetComponent<FixedSliceableComponent>();
                                  var shapeComponent = entity.GetComponent<ShapeComponent>();
                                  var viewComponent = entity.GetComponent<ViewComponent>();

                                  if (fixedSlice == null || viewComponent == null)
                                  {
                                      return;
                                  }

                                  // The first view transform stands for the piece from here on.
                                  // Scale and position changes are applied to it.
                                  var entityTransform = viewComponent.Transforms[0];
                                  var meshFilter = entity.GetComponent<MeshFilter>();

                                  // Touch input is re-enabled as soon as a piece with a view
                                  // arrives, before the mesh check. Pieces without a MeshFilter
                                  // still re-open cutting.
                                  CanCut = true;

                                  if (meshFilter == null)
                                  {
                                      return;
                                  }

                                  // Works out the cut axis from the mesh bounds the first time,
                                  // when the start point or length is unset. With size (2,1,4),
                                  // extents (1,0.5,2), centre (0,0,0) and direction (0,0,1),
                                  // Length = |4| = 4 and StartPoint = (0,0,2), the face at the
                                  // positive end of the direction. Cut depths are then measured
                                  // from there along the negative direction.
                                  if (fixedSlice.StartPoint == Vector3.zero || fixedSlice.Length == 0)
                                  {
                                      var mesh = fixedSlice.GetComponent<MeshFilter>()
                                                           .sharedMesh;
                                  
                                      var pivot = mesh.bounds.center;
                                      var size = mesh.bounds.size;
                                      var extents = mesh.bounds.extents;

                                      fixedSlice.Length = Mathf.Abs(size.x * fixedSlice.CutLocalDirection.x + size.y * fixedSlice.CutLocalDirection.y + size.z * fixedSlice.CutLocalDirection.z);
                                      fixedSlice.StartPoint = pivot + new Vector3(extents.x * fixedSlice.CutLocalDirection.x, extents.y * fixedSlice.CutLocalDirection.y, extents.z * fixedSlice.CutLocalDirection.z);
                                  }

                                  // Tracks volume only for pieces that have not yet been shaped by
                                  // a slicer or grater, still have cuts left and carry a
                                  // SliceComponent.
                                  if (fixedSlice.RemainingCut > 0 && fixedSlice.CutKnife != KnifeType.Slicer && fixedSlice.CutKnife != KnifeType.Grater && entity.HasComponent<SliceComponent>())
                                  {
                                      var sliceComponent = entity.GetComponent<SliceComponent>();
                                      // Snapshot of the budget. TakeWhile ends the subscription
                                      // the first time RemainingCut moves away from this value,
                                      // whether through a raycast cut or through this handler.
                                      var lastRemainingCut = fixedSlice.RemainingCut;
                                      sliceComponent.Volume
                                                    .DistinctUntilChanged()
                                                    .Where(v => v > 0 && sliceComponent.StartingVolume > 0)
                                                    .TakeWhile(_ => fixedSlice.RemainingCut > 0 && fixedSlice.RemainingCut == lastRemainingCut)
                                                    .Subscribe(f =>
                                                               {
                                                                   // Maps the remaining volume fraction to a cut cap.
                                                                   // With StartingVolume 10, Volume 6 and TotalCut 4,
                                                                   // percent is 0.6 and the limit is floor(2.4) = 2, so
                                                                   // RemainingCut becomes min(2, 4) = 2. Min and Clamp
                                                                   // mean the budget can only go down, within 0 to
                                                                   // TotalCut.
                                                                   var percent = sliceComponent.Volume.Value / sliceComponent.StartingVolume;
                                                                   var limit = Mathf.FloorToInt(percent * fixedSlice.TotalCut);
                                                                   fixedSlice.RemainingCut = Mathf.Clamp(Mathf.Min(limit, fixedSlice.RemainingCut), 0, fixedSlice.TotalCut);
                                                               })
                                                    .AddTo(Disposer)
                                                    .AddTo(viewComponent.Disposer);
                                  }

                                  // Merges five event types, each filtered to this entity and
                                  // mapped to IsSlice. IsSlice is read when the event fires, not
                                  // when the handler is set up, so only events that arrive after
                                  // the piece is flagged go on to shape it.
                                  var eventStart = EventSystem.OnEvent<FixedSliceStart>()
                                                              .Where(x => x.Entities.Contains(entity))
                                                              .Select(_ => fixedSlice.IsSlice)
                                                              .Merge(EventSystem.OnEvent<DragOutsideStart>()
                                                                                .Where(x => x.Entity == entity)
                                                                                .Select(_ => fixedSlice.IsSlice)
                                                              )
                                                              .Merge(EventSystem.OnEvent<UndoPizzaIngredient>()
                                                                                .Where(x => x.Entity == entity)
                                                                                .Select(_ => fixedSlice.IsSlice)
                                                              )
                                                              .Merge(EventSystem.OnEvent<UndoIngredientEvent>()
                                                                                .Where(x => x.Entity == entity)
                                                                                .Select(_ => fixedSlice.IsSlice)
                                                              )
                                                              .Merge(EventSystem.OnEvent<RecoverIngredientEvent>()
                                                                                .Where(x => x.Entity == entity)
                                                                                .Select(_ => fixedSlice.IsSlice)
                                                              );

                                  eventStart.Where(b => b)
                                            .Subscribe(b =>
                                                       {
                                                           // Grating zeroes ShredNum further down, so a piece
                                                           // that has already fanned out into shreds ignores
                                                           // later events. Slicer pieces are not limited this
                                                           // way.
                                                           if (fixedSlice.CutKnife == KnifeType.Grater && fixedSlice.ShredNum <= 0)
                                                           {
                                                               return;
                                                           }

                                                           // CutPoint is stored in local space. It is converted
                                                           // to world space here, before the scale on the
                                                           // transform changes.
                                                           var pointToTransform = entityTransform.TransformPoint(fixedSlice.CutPoint);
                                                           var center = Vector3.zero;
                                                           var size = Vector3.zero;
                                                           var averageColor = Color.white;

                                                           // Averages the red, green and blue channels of the
                                                           // current mesh's vertex colors. A mesh without
                                                           // vertex colors keeps white.
                                                           if (meshFilter.mesh.colors.Length > 0)
                                                           {
                                                               averageColor = new Color(meshFilter.mesh.colors.Select(c => c.r)
                                                                                                  .Average(),
                                                                                        meshFilter.mesh.colors.Select(c => c.g)
                                                                                                  .Average(),
                                                                                        meshFilter.mesh.colors.Select(c => c.b)
                                                                                                  .Average(),
                                                                                        1);
                                                           }

                                                           // The template mesh is chosen by the knife recorded
                                                           // when the cut was made.
                                                           SimpleMesh simpleMesh = null;

                                                           if (fixedSlice.CutKnife == KnifeType.Slicer)
                                                           {
                                                               center = fixedSlice.SliceMesh.bounds.center;
                                                               size = fixedSlice.SliceMesh.bounds.size;
                                                               simpleMesh = new SimpleMesh(fixedSlice.SliceMesh);
                                                           }

                                                           else if (fixedSlice.CutKnife == KnifeType.Grater)
                                                           {
                                                               center = fixedSlice.GrateMesh.bounds.center;
                                                               size = fixedSlice.GrateMesh.bounds.size;
                                                               simpleMesh = new SimpleMesh(fixedSlice.GrateMesh);
                                                           }
                                                           
                                                           // The piece's shape becomes a new mesh built from
                                                           // the slice or grate template rather than the cut
                                                           // fragment.
                                                           shapeComponent.ShapeMesh = simpleMesh;
                                                           // Color the mesh
                                                           var colors = new Color[simpleMesh.vertices.Length];

                                                           for (var i = 0; i < colors.Length; i++)
                                                           {
                                                               colors[i] = averageColor;
                                                           }
                                                           shapeComponent.ShapeMesh.colors = colors;

                                                           // Depth of the cut into the food, measured from
                                                           // StartPoint along the negative cut direction. With
                                                           // StartPoint (0,0,2), CutPoint (0,0,1) and direction
                                                           // (0,0,1) the depth is 1. Divided by a Length of 4,
                                                           // the curves below are sampled at 0.25.
                                                           var cutDistance = Vector3.Dot(fixedSlice.CutPoint - fixedSlice.StartPoint, -fixedSlice.CutLocalDirection);
                                                           var curveX = 1f;
                                                           var curveY = 1f;
                                                           var curveZ = 1f;
                                                           if (fixedSlice.CutKnife == KnifeType.Slicer)
                                                           {
                                                               curveX = fixedSlice.SliceScaleCurve.X.Evaluate(cutDistance / fixedSlice.Length);
                                                               curveY = fixedSlice.SliceScaleCurve.Y.Evaluate(cutDistance / fixedSlice.Length);
                                                               curveZ = fixedSlice.SliceScaleCurve.Z.Evaluate(cutDistance / fixedSlice.Length);
                                                           }
                                                           else if (fixedSlice.CutKnife == KnifeType.Grater)
                                                           {
                                                               curveX = fixedSlice.GrateScaleCurve.X.Evaluate(cutDistance / fixedSlice.Length);
                                                               curveY = fixedSlice.GrateScaleCurve.Y.Evaluate(cutDistance / fixedSlice.Length);
                                                               curveZ = fixedSlice.GrateScaleCurve.Z.Evaluate(cutDistance / fixedSlice.Length);
                                                           }

                                                           // Random stretch along X only, between 0.95 and
                                                           // 1.10, so consecutive slices don't look identical.
                                                           var rangeX = UnityEngine.Random.Range(0.95f, 1.10f);

                                                           transformData.LocalScale = new Vector3(curveX * rangeX, curveY, curveZ);

                                                           // A slicer piece takes the curve scale and moves to
                                                           // the stored cut point. A zero CutPoint is treated
                                                           // as unset and leaves the position alone.
                                                           if (fixedSlice.CutKnife == KnifeType.Slicer)
                                                           {
                                                               entityTransform.localScale = transformData.LocalScale;

                                                               if (fixedSlice.CutPoint != Vector3.zero)
                                                               {
                                                                   entityTransform.position = pointToTransform;
                                                               }
                                                           }

                                                           else if (fixedSlice.CutKnife == KnifeType.Grater)
                                                           {
                                                               // Finds the active outside food whose Pieces include
                                                               // the piece whose first view transform is this
                                                               // component's transform. Extra shreds are registered
                                                               // with that food.
                                                               var grate = IngredientEntities.Entities.Select(i => i.GetComponent<OutsideFoodComponent>())
                                                                                             .Where(i => i.gameObject.activeSelf && i.Pieces.Any(j => j.GetComponent<ViewComponent>().Transforms[0].Equals(fixedSlice.transform)))
                                                                                             .FirstOrDefault();
                                                               var transforms = new List<Transform>();
                                                               var numGrates = fixedSlice.ShredNum;

                                                               transforms.Add(entityTransform);
                                                               entityTransform.localScale = transformData.LocalScale;
                                                               // Zeroed before copies are made, so the guard at the
                                                               // top of this handler stops this piece from grating
                                                               // again.
                                                               fixedSlice.ShredNum = 0;

                                                               // Starts at 1 because the original piece counts as
                                                               // the first shred. A ShredNum of 3 makes two copies.
                                                               for (var i = 1; i < numGrates; i++)
                                                               {
                                                                   // Asks the ingredient cache for a copy first and
                                                                   // falls back to the prefab factory. Only a cached
                                                                   // copy re-enables cutting here.
                                                                   var newSlice = CachedIngredientsSystem.Instantiate(entityTransform.gameObject, entityTransform.parent);
                                                                   if (newSlice == null)
                                                                   {
                                                                       newSlice = PrefabFactory.Instantiate(entityTransform.gameObject, entityTransform.parent, true);
                                                                   }
                                                                   else
                                                                   {
                                                                       CanCut = true;
                                                                   }
                                                                   // Each copy gets its own jitter between 0.96 and
                                                                   // 1.08, applied to the whole scale. This comes on
                                                                   // top of the X jitter already in LocalScale.
                                                                   rangeX = UnityEngine.Random.Range(0.96f, 1.08f);
                                                                   newSlice.transform.localScale = transformData.LocalScale * rangeX;

                                                                   // Only when an owning outside food was found does
                                                                   // the copy become a full piece. It gets its own
                                                                   // scale data and a copy of the shape mesh, joins the
                                                                   // owner's Pieces, is flagged IsSlice, loses its
                                                                   // forward-pass agent and is announced as completed.
                                                                   // Without an owner, the copy is only scaled and
                                                                   // placed.
                                                                   if (grate != null)
                                                                   {
                                                                       var entity2 = newSlice.GetComponent<EntityBehaviour>().Entity;
                                                                       var transformData2 = entity2.GetComponent<TransformDataComponent>();
                                                                       var shapeComponent2 = entity2.GetComponent<ShapeComponent>();
                                                                       var fixedSlice2 = entity2.GetComponent<FixedSliceableComponent>();

                                                                       transformData2.LocalScale = transformData.LocalScale * rangeX;
                                                                       shapeComponent2.ShapeMesh = new SimpleMesh(shapeComponent.ShapeMesh);
                                                                       grate.Pieces.Add(entity2);
                                                                       fixedSlice2.IsSlice = true;
                                                                       if (entity2.HasComponent<ForwardPassAgent>())
                                                                       {
                                                                           entity2.RemoveComponent<ForwardPassAgent>();
                                                                       }
                                                                       UnityEngine.Object.Destroy(newSlice.GetComponent<ForwardPassAgent>());

                                                                       EventSystem.Publish(new FixedSliceCompleted(entity2));
                                                                   }

                                                                   transforms.Add(newSlice.transform);
                                                               }

                                                               // Every shred, the original included, is moved to
                                                               // the same world cut point.
                                                               if (fixedSlice.CutPoint != Vector3.zero)
                                                               {
                                                                   for (var i = 0; i < transforms.Count; i++)
                                                                   {
                                                                       transforms[i].position = pointToTransform;
                                                                   }
                                                               }
                                                           }

                                                           // Removes the forward-pass agent both from the
                                                           // entity and as a Unity component on the piece's
                                                           // transform. This holds for both knife types.
                                                           if (entity.HasComponent<ForwardPassAgent>())
                                                           {
                                                               entity.RemoveComponent<ForwardPassAgent>();
                                                           }
                                                           UnityEngine.Object.Destroy(entityTransform.GetComponent<ForwardPassAgent>());

                                                           EventSystem.Publish(new FixedSliceCompleted(entity));
                                                       })
                                            .AddTo(Disposer)
                                            .AddTo(viewComponent.Disposer);
                              })
                   .AddTo(Disposer);

        // For each interactable, subscribes to clicks and drags on each of its touch areas.
        InteractableEntities.OnAdd()
                            .Subscribe(entity =>
                                       {
                                           var interactable = entity.GetComponent<InteractableComponent>();
                                           // A depth just past the near clip plane makes
                                           // ScreenToWorldPoint return a point directly in front
                                           // of the camera under the pointer.
                                           var z = Camera.nearClipPlane + 0.01f;
                                           // The knife is captured once, when the interactable is
                                           // added. It is the one used below for the mesh checks
                                           // and for CutKnife.
                                           var knifeComponent = KnifeEntities.Entities.FirstOrDefault().GetComponent<KnifeComponent>();

                                           for (var i = 0; i < interactable.TouchAreas.Length; i++)
                                           {
                                               if (interactable.TouchAreas[i] == null)
                                               {
                                                   continue;
                                               }

                                               interactable.TouchAreas[i]
                                                           .OnPointerClickAsObservable()
                                                           .Merge(interactable.TouchAreas[i]
                                                                              .OnDragAsObservable())
                                                           .TakeWhile(_ => this.KnifeComponent != null)
                                                           .Where(_ => this.KnifeComponent.Type.Value == KnifeType.Slicer || this.KnifeComponent.Type.Value == KnifeType.Grater)
                                                           .Where(_ => CanCut)
                                                           .Subscribe(e =>
                                                                      {
                                                                          // Get either the meat or cheese game object from the raycast hit
                                                                          var worldPoint = Camera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, z));
                                                                          // The ray runs from the camera through the pointer's
                                                                          // world point. Only colliders on the food layers
                                                                          // within Distance are hit.
                                                                          var ray = new Ray(Camera.transform.position, Vector3.Normalize(worldPoint - Camera.transform.position));
                                                                          var hitCount = Physics.RaycastNonAlloc(ray, raycastHits, Distance, LayerMaskUtilities.FoodMask);

                                                                          if (hitCount > 0)
                                                                          {
                                                                              // RaycastNonAlloc does not order its results by
                                                                              // distance. The first eligible hit in buffer order
                                                                              // is cut, and the break at the end limits each
                                                                              // pointer event to one cut.
                                                                              for (var j = 0; j < hitCount; j++)
                                                                              {
                                                                                  // The hit's entity is found through the rigidbody it
                                                                                  // belongs to. Its first view transform is used later
                                                                                  // to place the published cut point.
                                                                                  var targetEntity = raycastHits[j].rigidbody.GetComponent<EntityBehaviour>().Entity;
                                                                                  var targetTransform = targetEntity.GetComponent<ViewComponent>().Transforms[0];
                                                                                  var sliceComponent = targetEntity.GetComponent<FixedSliceableComponent>();

                                                                                  // Skips hits that are not sliceable, are already
                                                                                  // slices or have no cuts left. The loop then tries
                                                                                  // the next hit.
                                                                                  if (sliceComponent == null || sliceComponent.IsSlice || sliceComponent.RemainingCut <= 0)
                                                                                  {
                                                                                      continue;
                                                                                  }

                                                                                  // Skips food that has no template mesh for the
                                                                                  // current knife. Shaping would have nothing to swap
                                                                                  // in.
                                                                                  if (knifeComponent.Type.Value == KnifeType.Slicer && sliceComponent.SliceMesh == null)
                                                                                  {
                                                                                      continue;
                                                                                  }
                                                                                  if (knifeComponent.Type.Value == KnifeType.Grater && sliceComponent.GrateMesh == null)
                                                                                  {
                                                                                      continue;
                                                                                  }

                                                                                  // The decrement comes before the slice. It also ends
                                                                                  // this food's volume-tracking subscription, because
                                                                                  // TakeWhile sees the budget change.
                                                                                  sliceComponent.RemainingCut -= 1;

                                                                                  // Need the dot product of the raycast hit point to the entity's start
                                                                                  // so we can remember where the cut occurred during the don't care phase
                                                                                  // so we can determine which part is larger and set that part to be sliced
                                                                                  var cutMesh = targetEntity.GetComponent<MeshFilter>()
                                                                                                            .mesh;
                                                                                  // The hit point is converted to local space and
                                                                                  // projected onto the cut axis, giving the depth of
                                                                                  // the touch. midPoint is the depth of the mesh
                                                                                  // bounds centre, measured the same way.
                                                                                  var cutDistance = Vector3.Dot(sliceComponent.transform.InverseTransformPoint(raycastHits[j].point) - sliceComponent.StartPoint, -sliceComponent.CutLocalDirection);
                                                                                  var midPoint = Vector3.Dot(cutMesh.bounds.center - sliceComponent.StartPoint, -sliceComponent.CutLocalDirection);
                                                                                  var cutDir = sliceComponent.CutLocalDirection;
                                                                                  var planePoint = Vector3.zero;

                                                                                  // A touch past the middle cuts from the far end, so
                                                                                  // cutDir is flipped. Vertices deeper than the last
                                                                                  // key time of the X slice curve × Length score 0.
                                                                                  // The deepest remaining vertex is chosen: with
                                                                                  // Length 4, last key time 1 and depths 0, 1, 3, 4.5,
                                                                                  // the vertex at 3 wins. Both knives use the slice
                                                                                  // curve keys here.
                                                                                  if (cutDistance > midPoint)
                                                                                  {
                                                                                      // We need a point on a plane in order to find the two pieces that get cut                                 
                                                                                      cutDir *= -1;
                                                                                      var lengthLimit = sliceComponent.Length * sliceComponent.SliceScaleCurve.X.keys[sliceComponent.SliceScaleCurve.X.length - 1].time;
                                                                                      planePoint = cutMesh.vertices.OrderBy(v =>
                                                                                      {
                                                                                          var diff = Vector3.Dot(v - sliceComponent.StartPoint, -sliceComponent.CutLocalDirection);
                                                                                          if (diff > lengthLimit)
                                                                                          {
                                                                                              diff = 0;
                                                                                          }
                                                                                          return diff;
                                                                                      })
                                                                                                          .LastOrDefault();
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      // A touch nearer the start cuts from the start.
                                                                                      // Vertices shallower than the first key time ×
                                                                                      // Length score 100. The shallowest remaining vertex
                                                                                      // is chosen: with a limit of 0.1 and depths 0, 0.2,
                                                                                      // 1, the vertex at 0.2 wins.
                                                                                      var lengthLimit = sliceComponent.Length * sliceComponent.SliceScaleCurve.X.keys[0].time;
                                                                                      planePoint = cutMesh.vertices.OrderBy(v =>
                                                                                      {
                                                                                          var diff = Vector3.Dot(v - sliceComponent.StartPoint, -sliceComponent.CutLocalDirection);
                                                                                          if (diff < lengthLimit)
                                                                                          {
                                                                                              diff = 100;
                                                                                          }
                                                                                          return diff;
                                                                                      })
                                                                                                          .FirstOrDefault();
                                                                                  }
                                                                                  // Moves the plane one Thickness from the chosen end
                                                                                  // vertex into the food, in both cases. For example,
                                                                                  // from depth 0.2 with Thickness 0.175 the plane
                                                                                  // moves to depth 0.375, or from depth 3 back to
                                                                                  // 2.825.
                                                                                  planePoint -= cutDir * sliceComponent.Thickness;

                                                                                  sliceComponent.CutKnife = knifeComponent.Type.Value;
                                                                                  // Projects the plane point onto the axis through
                                                                                  // StartPoint and then moves half a Thickness back
                                                                                  // toward the chosen end. The cut point lands in the
                                                                                  // middle of the slab, at depth 0.2875 or 2.9125 in
                                                                                  // the examples above.
                                                                                  sliceComponent.CutPoint = sliceComponent.StartPoint + -sliceComponent.CutLocalDirection * Vector3.Dot(planePoint - sliceComponent.StartPoint, -sliceComponent.CutLocalDirection) + cutDir * sliceComponent.Thickness * 0.5f;
                                                                                  // The world-space cut direction is stored for the
                                                                                  // published plane and for the up-vector cross
                                                                                  // product below.
                                                                                  sliceComponent.CurrentCutDirection = sliceComponent.transform.TransformDirection(cutDir);
                                                                                  // Blocks further touches until a new piece entity
                                                                                  // arrives through FixedSlices and sets the flag
                                                                                  // again.
                                                                                  CanCut = false;

                                                                                  // Built in the food's local space from the
                                                                                  // inward-shifted plane point and the possibly
                                                                                  // flipped direction. This is the plane the mesh is
                                                                                  // actually split along.
                                                                                  var normal = Helpers.PlaneFromPointAndNormal(planePoint, cutDir);

                                                                                  // Publish an event for the position of the slice
                                                                                  var upDir = Vector3.Cross(sliceComponent.CurrentCutDirection, Vector3.up);
                                                                                  var pointTarget = targetTransform.TransformPoint(sliceComponent.CutPoint);

                                                                                  // Subscribers get the world-space plane through the
                                                                                  // cut point, with its normal along the stored cut
                                                                                  // direction.
                                                                                  EventSystem.Publish(new SlicedDataEvent(targetEntity,
                                                                                                                          new SliceData
                                                                                                                          {
                                                                                                                                  Plane = new Plane(sliceComponent.CurrentCutDirection, pointTarget),
                                                                                                                                  Vertices = new[] { pointTarget, pointTarget - upDir, pointTarget + upDir }
                                                                                                                          }));

                                                                                  // Cut it at the dot product of the hit to centers point, same direction as the raycast along the "up direction" of the game
                                                                                  TurboSlicerSingleton.Instance.Slice(sliceComponent.gameObject, normal, false);
                                                                                  
                                                                                  // Stops after the first food that is actually cut,
                                                                                  // so one touch never cuts several overlapping items.
                                                                                  break;
                                                                              }
                                                                          }
                                                                      })
                                                           .AddTo(Disposer)
                                                           .AddTo(interactable.Disposer);
                                           }
                                       })
                            .AddTo(Disposer);
    }
}
