/*
 * Lets the player drag dish parts and sends each one back to its home spot when released. The
 * first camera entity's Camera and CameraComponent are cached. Each dish part's home position is
 * re-recorded whenever the part is ready while the camera is idle on a Feeding target. When a part
 * becomes ready, its pieces turn kinematic, pointer events from it and its child triggers are
 * merged, and its bounds are measured once. Presses select it, drags move it in x and y above the
 * surface below, and release tweens it home at BackSpeed; all input is ignored while
 * StreamSystem.FoodReady is false.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
using System.Collections.Generic;
using Zenject;
using UniRx;
using UniRx.Triggers;

public class DishPartSelectionSystem : SystemBehaviour
{
    /// <summary>
    /// Units per second for the return tween; duration is distance divided by this, so a part
    /// released 6 units from home takes 2 seconds at the default 3.
    /// </summary>
    public float BackSpeed = 3f;

    [Inject]
    StreamSystem StreamSystem { get; set; }

    [Inject]
    CameraEntities CameraEntities { get; set; }

    IGroup DishPartEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        DishPartEntities = CreateGroup(typeof(DishPartComponent));
    }

    /// <summary>
    /// Filled from the first camera entity only, since First() ends that subscription after one;
    /// each dish-part subscription reads Camera.State at once, so a camera entity has to be added
    /// before any dish part.
    /// </summary>
    CameraComponent Camera;
    Camera MainCamera;

    public override void OnEnable()
    {
        base.OnEnable();

        CameraEntities.OnAdd().First()
           .Subscribe(entity =>
           {
               MainCamera = entity.GetComponent<Camera>();
               Camera = entity.GetComponent<CameraComponent>();
           })
           .AddTo(Disposer);

        DishPartEntities.OnAdd()
                        .Subscribe(entity =>
                        {
                            var dishPart = entity.GetComponent<DishPartComponent>();
                            // Home position the part returns to; taken at add time, overwritten by
                            // the subscription below, and read by the release handler through the
                            // closure.
                            var origin = dishPart.transform.position;
                            // The running return tween for this part, shared by the press and
                            // release handlers so either can stop it.
                            Tweener tweener = null;

                            // Each of the three sources is mapped to true and merged so a change
                            // in any of them re-checks the combined condition below.
                            Camera.State
                                  .DistinctUntilChanged()
                                  .Select(_ => true)
                                  .Merge(
                                      Camera.CameraTarget
                                            .DistinctUntilChanged()
                                            .Select(_ => true))
                                  .Merge(
                                      dishPart.IsReady
                                              .DistinctUntilChanged()
                                              .Select(_ => true))
                                  .Where(_ => dishPart.IsReady.Value &&
                                              Camera.State.Value == CameraState.Idle &&
                                              Camera.CameraTarget.Value.Type == CameraTargetTag.Feeding)
                                  .Subscribe(_ =>
                                  {
                                      origin = dishPart.transform.position;
                                  })
                                  .AddTo(Disposer)
                                  .AddTo(dishPart.Disposer);


                            // Input is wired when IsReady turns true, not at add time, so the part
                            // only becomes interactive once ready.
                            dishPart.IsReady
                                    .DistinctUntilChanged()
                                    .Where(b => b)
                                    .Subscribe(unused =>
                                    {
                                        // Height from the bottom of the bounds up to the pivot,
                                        // eased toward GetOffset while dragging or returning and
                                        // reset to 0 on each press.
                                        var offset = 0f;
                                        // Kinematic pieces are not moved by physics, so the direct
                                        // transform moves below are not fought by the simulation.
                                        for (var i = 0; i < dishPart.Pieces.Count; ++i)
                                        {
                                            var rb = dishPart.Pieces[i].GetComponentInChildren<Rigidbody>();
                                            if (rb != null)
                                            {
                                                rb.isKinematic = true;
                                            }
                                        }

                                        var onPointerDown = dishPart.OnPointerDownAsObservable();
                                        var onPointerUp = dishPart.OnPointerUpAsObservable();
                                        var onDrag = dishPart.OnDragAsObservable();

                                        // Merging child triggers lets a press on any child select
                                        // the whole part; the IsChildOf filter keeps only triggers
                                        // under this part's transform.
                                        foreach (var a in dishPart.GetComponentsInChildren<ObservablePointerDownTrigger>()
                                            .Where(trigger => trigger.transform.IsChildOf(dishPart.transform)))
                                        {
                                            onPointerDown = onPointerDown.Merge(a.OnPointerDownAsObservable());
                                        }

                                        // End-drag counts as a release, so a drag that ends away
                                        // from the part still sends it home.
                                        onPointerUp = onPointerUp.Merge(dishPart.OnEndDragAsObservable());
                                        foreach (var a in dishPart.GetComponentsInChildren<ObservablePointerUpTrigger>()
                                            .Where(trigger => trigger.transform.IsChildOf(dishPart.transform)))
                                        {
                                            onPointerUp = onPointerUp.Merge(a.OnPointerUpAsObservable());
                                        }
                                        foreach (var a in dishPart.GetComponentsInChildren<ObservableEndDragTrigger>()
                                            .Where(trigger => trigger.transform.IsChildOf(dishPart.transform)))
                                        {
                                            onPointerUp = onPointerUp.Merge(a.OnEndDragAsObservable());
                                        }


                                        foreach (var a in dishPart.GetComponentsInChildren<ObservableDragTrigger>()
                                            .Where(trigger => trigger.transform.IsChildOf(dishPart.transform)))
                                        {
                                            onDrag = onDrag.Merge(a.OnDragAsObservable());
                                        }

                                        // Bounds are measured once, including inactive renderers,
                                        // keeping only meshes linked to the pivot through
                                        // overlaps.
                                        var renderers = dishPart.GetComponentsInChildren<MeshRenderer>(true).ToList();
                                        var bounds = GetBounds(dishPart, renderers, true);
                                        // The center is stored in local space so it follows the
                                        // part as it moves; the size stays the world size measured
                                        // now.
                                        dishPart.Bounds = new Bounds(dishPart.transform.InverseTransformPoint(bounds.center), bounds.size);

                                        onPointerDown
                                            .Subscribe(_ =>
                                            {
                                                if (!StreamSystem.FoodReady)
                                                {
                                                    return;
                                                }
                                                dishPart.IsSelected.Value = true;
                                                offset = 0f;
                                                // A press stops any return in progress, so the part
                                                // stays where it is and follows the pointer from
                                                // there.
                                                if (tweener != null)
                                                {
                                                    tweener.Kill();
                                                    tweener = null;
                                                }
                                            }).AddTo(Disposer).AddTo(dishPart.Disposer);

                                        onDrag.Where(_ => dishPart.IsSelected.Value)
                                              .Subscribe(e =>
                                              {
                                                  if (!StreamSystem.FoodReady)
                                                  {
                                                      return;
                                                  }
                                                  // The pointer is projected at the part's own depth
                                                  // from the camera and z is then forced back, so
                                                  // dragging moves the part only in x and y.
                                                  var delta = MainCamera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, MainCamera.WorldToScreenPoint(dishPart.transform.position).z));
                                                  delta.z = dishPart.transform.position.z;
                                                  // With factor Time.deltaTime * 10, at 60 fps the
                                                  // offset closes about a sixth of its remaining gap
                                                  // each frame.
                                                  offset = Mathf.Lerp(offset, GetOffset(dishPart, dishPart.Bounds), Time.deltaTime * 10f);
                                                  // Clamping keeps the bottom of the bounds at or
                                                  // above the surface below, so dragging down into it
                                                  // stops at its top.
                                                  dishPart.transform.position = ClampHeight(dishPart, dishPart.Bounds, delta, offset);
                                              })
                                              .AddTo(Disposer).AddTo(dishPart.Disposer);

                                        // Only a selected part reacts, so a release on a part that
                                        // was never pressed, or pressed while food was not ready,
                                        // is ignored.
                                        onPointerUp.Where(_ => dishPart.IsSelected.Value)
                                            .Subscribe(_ =>
                                            {
                                                if (!StreamSystem.FoodReady)
                                                {
                                                    return;
                                                }
                                                var distance = Vector3.Distance(dishPart.transform.position, origin);
                                                var duration = distance / BackSpeed;

                                                if (tweener != null)
                                                {
                                                    tweener.Kill();
                                                }
                                                tweener = dishPart.transform.DOMove(origin, duration)
                                                                 .SetEase(Ease.Linear)
                                                                 .OnUpdate(() =>
                                                                           {
                                                                               offset = Mathf.Lerp(offset, GetOffset(dishPart, dishPart.Bounds), 10f * Time.deltaTime);
                                                                               dishPart.transform.position = ClampHeight(dishPart, dishPart.Bounds, dishPart.transform.position, offset);
                                                                           })
                                                                 .OnComplete(() =>
                                                                 {
                                                                     // Clamping can leave the part short of origin, so a
                                                                     // second, unclamped move covers the rest; selection
                                                                     // clears right away without waiting for that move.
                                                                     duration = Vector3.Distance(dishPart.transform.position, origin) / BackSpeed;
                                                                     dishPart.transform.DOMove(origin, duration)
                                                                                    .SetEase(Ease.Linear);
                                                                     dishPart.IsSelected.Value = false;
                                                                 });
                                            })
                                            .AddTo(Disposer).AddTo(dishPart.Disposer);

                                        // A part disabled mid-drag gets its selection cleared one
                                        // frame later.
                                        dishPart.OnDisableAsObservable().DelayFrame(1)
                                               .Subscribe(_ => dishPart.IsSelected.Value = false)
                                               .AddTo(Disposer).AddTo(dishPart.Disposer);
                                    })
                                    .AddTo(Disposer)
                                    .AddTo(dishPart.Disposer);
                        })
                        .AddTo(Disposer);
    }

    /// <summary>
    /// Returns a world-space box that contains the target's pivot, since it starts as a zero-size
    /// box there. With onlyIntersects, renderer boxes that contain the pivot seed a set, and boxes
    /// overlapping any member are added pass by pass. For example, with A holding the pivot, B
    /// touching A and C touching only B, the first pass adds B, the second adds C and the third
    /// adds nothing, which ends the loop. A SkinnedMeshRenderer under the target is added when one
    /// is found.
    /// </summary>
    Bounds GetBounds(DishPartComponent target, List<MeshRenderer> renderers, bool onlyIntersects = false)
    {
        var bounds = new Bounds(target.transform.position, Vector3.zero);
        var allBounds = renderers.Select(r => r.bounds).ToList();

        if (onlyIntersects && allBounds.Count > 0)
        {
            var all = allBounds.ToList();
            var intersects = all;
            var connected = all.Where(b => b.Contains(target.transform.position)).ToList();
            if (connected.Count == 0)
            {
                // If no box holds the pivot, one box is picked by ordering on the magnitude of its
                // ClosestPoint to the pivot, so the fill has a seed.
                connected.Add(all.OrderBy(b => b.ClosestPoint(target.transform.position).magnitude).FirstOrDefault());
            }
            // Clearing makes the counts differ, as connected holds at least one box, so the loop
            // runs at least once; it stops after a pass in which connected did not grow.
            allBounds.Clear();
            while (allBounds.Count != connected.Count)
            {
                // The pass walks snapshots so boxes can be appended to connected while it runs.
                allBounds = connected.ToList();
                intersects = all.Except(connected).ToList();
                foreach (var b in allBounds)
                {
                    foreach (var other in intersects)
                    {
                        if (connected.Contains(other))
                        {
                            continue;
                        }
                        if (b.Intersects(other))
                        {
                            connected.Add(other);
                        }
                    }
                }
            }
        }

        // Without onlyIntersects the result is every renderer's bounds plus the pivot; with no
        // renderers it stays a zero-size box at the pivot.
        foreach (var b in allBounds)
        {
            bounds.Encapsulate(b);
        }

        var rendererSkinned = target.transform.GetComponentInChildren<SkinnedMeshRenderer>(true);
        if (rendererSkinned != null)
        {
            bounds.Encapsulate(rendererSkinned.bounds);
        }

        return bounds;
    }

    /// <summary>
    /// Height of the pivot above the bottom of the bounds; for example pivot y 1.0, world center y
    /// 1.2 and extents.y 0.5 give a bottom of 0.7 and an offset of 0.3.
    /// </summary>
    float GetOffset(DishPartComponent target, Bounds bounds)
    {
        var position = target.transform.position;
        return position.y - target.transform.TransformPoint(bounds.center).y + bounds.extents.y;
    }

    /// <summary>
    /// Raises position.y so the bottom of the bounds rests on the first ConstrainMask surface
    /// below; higher positions come back unchanged.
    /// </summary>
    Vector3 ClampHeight(DishPartComponent target, Bounds bounds, Vector3 position, float bottomOffset)
    {
        var bottom = 0f;

        var bottomPlaneY = 0f;
        // A box the size of the part's extents starts 1 unit above the bounds' center and sweeps
        // 10 units down from the part's current transform, not from position; with no hit the
        // floor stays at y 0.
        if (Physics.BoxCast(target.transform.TransformPoint(bounds.center) + new Vector3(0, 1f, 0), bounds.extents, Vector3.down, out RaycastHit hit, Quaternion.identity, 10f, target.ConstrainMask))
        {
            bottomPlaneY = hit.point.y;
        }
        bottom = bottomPlaneY + bottomOffset;

        // Example: a hit at 0.2 and an offset of 0.3 give a minimum of 0.5, so a requested y of
        // 0.1 becomes 0.5.
        position.y = Mathf.Max(position.y, bottom);
        return position;
    }
}
