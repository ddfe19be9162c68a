/*
 * Lets entities with a DragComponent drag a Target GameObject in 3D with pointer input, then send
 * it back to where it started, drop it on a release surface, destroy it or hide it. Initialize
 * builds the entity groups and makes IgnorePhysicsLayer collide with nothing. OnEnable waits for
 * the first camera entity, then OnDependenciesLoaded wires every current and future DragComponent
 * to its pointer streams. For each entity, the saved layers, rigidbodies, drag offset and tween
 * live in closure locals that all that entity's subscriptions share. A non-null Target is frozen
 * and moved to the ignore layer, and Dragging turning false runs the release logic that restores
 * it and sets Target back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using Random = UnityEngine.Random;

public class DragSystem : SystemBehaviour
{
    /// <summary>
    /// Reused buffer for the tap-placement RaycastNonAlloc; hits beyond its 100 slots are not
    /// reported.
    /// </summary>
    RaycastHit[] raycastHits = new RaycastHit[100];

    /// <summary>
    /// Set from the first camera entity; every pointer ray starts here, and the drag handlers are
    /// wired only after it is assigned.
    /// </summary>
    Camera Camera;

    IGroup Draggables;
    IGroup Cameras;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Draggables = CreateGroup(typeof(DragComponent));
        Cameras = CreateGroup(typeof(Camera), typeof(CameraComponent));

        // Layers 0 to 31 cover every Unity layer, so objects parked on IgnorePhysicsLayer during a
        // drag collide with nothing, themselves included.
        for (int iter = 0; iter < 32; iter++)
        {
            Physics.IgnoreLayerCollision(LayerUtilities.IgnorePhysicsLayer, iter, true);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // FirstOrDefault takes only the first camera entity added, so later cameras are ignored
        // and OnDependenciesLoaded runs once; if no camera entity ever arrives, no drag handling
        // is wired.
        Cameras.OnAdd().FirstOrDefault().Subscribe(entity =>
        {
            Camera = entity.GetComponent<Camera>();
            OnDependenciesLoaded();
        }).AddTo(Disposer);
    }

    /// <summary>
    /// For each DragComponent entity it resolves the pointer streams, then subscribes to Activate,
    /// Target, Dragging and the pointer events, which all share one set of closure locals.
    /// </summary>
    void OnDependenciesLoaded()
    {
        // Wiring happens one frame after the entity joins the group, not in the same frame.
        Draggables.OnAdd().DelayFrame(1).Subscribe(entity =>
        {
            var dragComponent = entity.GetComponent<DragComponent>();
            // targets and layers are parallel lists: layers[i] holds the original layer of
            // targets[i] while the Target is held.
            var targets = new List<GameObject>();
            var layers = new List<int>();
            var rigidbodies = new List<Rigidbody>();
            var dragAndReleaseMask = new LayerMask();
            var dragOffset = Vector3.zero;
            // Shared by the pointer-down and drag handlers; it always holds the latest successful
            // hit.
            var hitInfo = new RaycastHit();

            Tweener tweener = null;

            bool dragAdjusted = false;

            dragComponent.Release = false;
            // Gathered once at wiring time, so children added later are not shown or hidden by
            // this system.
            dragComponent.Renderers = dragComponent.GetComponentsInChildren<Renderer>().ToList();
            dragComponent.Colliders = dragComponent.GetComponentsInChildren<Collider>().ToList();

            if (entity.HasComponent<InteractableComponent>())
            {
                var interactableComponent = entity.GetComponent<InteractableComponent>();

                // Each touch area's events are merged into one stream per event kind; with no
                // touch areas the streams stay null and the fallbacks below apply.
                foreach (var touchArea in interactableComponent.TouchAreas)
                {
                    dragComponent.OnPointerDown = dragComponent.OnPointerDown != null
                            ? Observable.Merge(dragComponent.OnPointerDown, touchArea.OnPointerDownAsObservable())
                            : touchArea.OnPointerDownAsObservable();

                    dragComponent.OnBeginDrag = dragComponent.OnBeginDrag != null
                            ? Observable.Merge(dragComponent.OnBeginDrag, touchArea.OnBeginDragAsObservable())
                            : touchArea.OnBeginDragAsObservable();

                    dragComponent.OnDrag = dragComponent.OnDrag != null
                            ? Observable.Merge(dragComponent.OnDrag, touchArea.OnDragAsObservable())
                            : touchArea.OnDragAsObservable();

                    dragComponent.OnEndDrag = dragComponent.OnEndDrag != null
                            ? Observable.Merge(dragComponent.OnEndDrag, touchArea.OnEndDragAsObservable())
                            : touchArea.OnEndDragAsObservable();

                    dragComponent.OnPointerUp = dragComponent.OnPointerUp != null
                            ? Observable.Merge(dragComponent.OnPointerUp, touchArea.OnPointerUpAsObservable())
                            : touchArea.OnPointerUpAsObservable();

                    dragComponent.OnDisable = dragComponent.OnDisable != null
                            ? Observable.Merge(dragComponent.OnDisable, touchArea.OnDisableAsObservable())
                            : touchArea.OnDisableAsObservable();
                }

                // A change in either property pushes IsInteractable into Activate, so Activate
                // follows it. If IsInteractable is false and Activate is set to true, Activate
                // emits and is set straight back to false.
                dragComponent.Activate.DistinctUntilChanged().Merge(interactableComponent.IsInteractable.DistinctUntilChanged())
                        .Subscribe(value => dragComponent.Activate.Value = interactableComponent.IsInteractable.Value)
                        .AddTo(Disposer)
                        .AddTo(dragComponent.Disposer);
            }

            // Without touch areas, or when a stream is still null, the events come from the
            // DragComponent's own GameObject.
            if (dragComponent.OnPointerDown == null)
            {
                dragComponent.OnPointerDown = dragComponent.OnPointerDownAsObservable();
            }

            if (dragComponent.OnBeginDrag == null)
            {
                dragComponent.OnBeginDrag = dragComponent.OnBeginDragAsObservable();
            }

            if (dragComponent.OnDrag == null)
            {
                dragComponent.OnDrag = dragComponent.OnDragAsObservable();
            }

            if (dragComponent.OnEndDrag == null)
            {
                dragComponent.OnEndDrag = dragComponent.OnEndDragAsObservable();
            }

            if (dragComponent.OnPointerUp == null)
            {
                dragComponent.OnPointerUp = dragComponent.OnPointerUpAsObservable();
            }

            if (dragComponent.OnDisable == null)
            {
                dragComponent.OnDisable = dragComponent.OnDisableAsObservable();
            }

            // Held objects sit on IgnorePhysicsLayer, so clearing that bit keeps the dragger mask
            // from reporting the object under the pointer.
            if (dragComponent.draggerMask.Contains(LayerUtilities.IgnorePhysicsLayer))
            {
                dragComponent.draggerMask &= ~(1 << LayerUtilities.IgnorePhysicsLayer);
            }

            // Pointer rays use both masks; releaseMask alone later decides whether a hit counts as
            // a release surface.
            dragAndReleaseMask = dragComponent.draggerMask | dragComponent.releaseMask;

            // While an UnlockableComponent exists and is locked, Activate changes are ignored in
            // both directions.
            dragComponent.Activate.DistinctUntilChanged().Subscribe(b =>
            {
                UnlockableComponent unlockableComponent = entity.GetComponent<UnlockableComponent>();

                if (unlockableComponent != null)
                {
                    if (!unlockableComponent.IsUnlocked.Value) return;
                }

                // Activation shows the renderers and clears Dragging, which runs the release
                // subscription if a Target is still held.
                if (b)
                {
                    foreach (Renderer renderer in dragComponent.Renderers)
                    {
                        renderer.enabled = true;
                    }

                    dragComponent.Dragging.Value = false;
                }
                else
                {
                    if (!dragComponent.RenderTouchObjectWhileDragging)
                    {
                        foreach (Renderer renderer in dragComponent.Renderers)
                        {
                            renderer.enabled = false;
                        }
                    }

                    // Deactivation restores saved layers and physics of a held Target before
                    // dropping it, so nothing stays on IgnorePhysicsLayer.
                    for (var iter = 0; iter < targets.Count && iter < layers.Count; iter++)
                    {
                        if (targets[iter] == null) continue;
                        targets[iter].layer = layers[iter];
                    }

                    // Physics is re-enabled only while a Target is still set; the rigidbodies list
                    // itself is kept until the next Target replaces it.
                    if (dragComponent.Target.Value != null)
                    {
                        for (var iter = 0; iter < rigidbodies.Count; iter++)
                        {
                            if (rigidbodies[iter] == null) continue;
                            rigidbodies[iter].isKinematic = false;
                        }
                    }

                    dragComponent.Target.Value = null;
                    targets.Clear();
                    layers.Clear();
                }
            }).AddTo(Disposer).AddTo(dragComponent.Disposer);



            // DistinctUntilChanged means assigning the same object again does not save its layers
            // twice; null is filtered, so clearing Target does nothing here.
            dragComponent.Target.DistinctUntilChanged().Where(g => g != null).Subscribe(g =>
            {
                // Every child rigidbody is frozen below and unfrozen again when the Target is
                // released.
                rigidbodies = g.GetComponentsInChildren<Rigidbody>().ToList();

                targets = g.GetComponentsInChildren<Renderer>().Select(y => y.gameObject)
                        .ToList();

                // GameObjects holding both a renderer and a collider are added to the list only
                // once.
                targets.AddRange(g.GetComponentsInChildren<Collider>().Select(y => y.gameObject)
                        .Where(y => !targets.Contains(y)));

                // Kinematic bodies stay where the drag places them instead of being moved by
                // physics.
                for (var iter = 0; iter < rigidbodies.Count; iter++)
                {
                    rigidbodies[iter].isKinematic = true;
                }

                // layers is appended to, not replaced, so it stays parallel to targets only if it
                // was cleared when the previous Target was released.
                for (var iter = 0; iter < targets.Count; iter++)
                {
                    layers.Add(targets[iter].layer);
                    targets[iter].layer = LayerUtilities.IgnorePhysicsLayer;
                }

                if (!dragComponent.RenderTouchObjectWhileDragging)
                {
                    foreach (Renderer renderer in dragComponent.Renderers)
                    {
                        renderer.enabled = false;
                    }
                }
            }).AddTo(Disposer).AddTo(dragComponent.Disposer);



            // Release logic runs whenever Dragging is false while a Target is held, whether
            // through end-drag, disable, activation or pointer-up.
            dragComponent.Dragging.Where(b => !b && dragComponent.Target.Value != null).Subscribe(unused =>
            {
                // Not releasing, or BackToOriginAfterReleaseTrue, sends the Target back to
                // StartPosition, but only when a TouchObject is known; otherwise control falls
                // through to the immediate release below.
                if (dragComponent.BackToOriginAfterReleaseTrue || !dragComponent.Release)
                {
                    if (dragComponent.TouchObject != null)
                    {
                        // Any running move or punch tween is killed first, so two tweens never
                        // drive the shared variable at once.
                        if (tweener != null)
                        {
                            tweener.Kill(false);
                            tweener = null;
                        }

                        // Eases the Target from where it is to StartPosition over Duration
                        // seconds.
                        tweener = dragComponent.Target.Value.transform.DOMove(dragComponent.StartPosition, dragComponent.Duration).SetEase(Ease.InQuad);

                        // Stops the move if the Target is destroyed before the tween ends.
                        dragComponent.Target.Value.OnDestroyAsObservable().Where(_ => tweener != null).Subscribe(_ =>
                        {
                            tweener.Kill(false);
                            tweener = null;
                        }).AddTo(Disposer);

                        // The rest of the release (layers, physics, clearing Target) waits until
                        // Duration has passed, so the object flies back still frozen and on the
                        // ignore layer.
                        Observable.Timer(TimeSpan.FromSeconds(dragComponent.Duration)).Subscribe(_ =>
                        {
                            if (tweener != null)
                            {
                                tweener.Kill(false);
                                tweener = null;
                            }

                            if (dragComponent.TouchObject != null)
                            {
                                // The punch adds up to 0.4 on each scale axis over 0.2 seconds
                                // with 10 vibrations; both OnComplete and OnKill restore the
                                // captured scale, so a punch cut short by the next release still
                                // snaps back.
                                var originalScale = dragComponent.TouchObject.transform.localScale;
                                tweener = dragComponent.TouchObject.transform.DOPunchScale(0.4f * Vector3.one, 0.2f, 10, 1);
                                tweener.OnComplete(() => { dragComponent.TouchObject.transform.localScale = originalScale; });
                                tweener.OnKill(() => { dragComponent.TouchObject.transform.localScale = originalScale; });
                            }

                            // Here only DestroyTargetAfterReleaseFalse with no release destroys
                            // the Target; otherwise it may be deactivated, and its layers are
                            // restored.
                            if (dragComponent.DestroyTargetAfterReleaseFalse && !dragComponent.Release)
                            {
                                UnityEngine.Object.Destroy(dragComponent.Target.Value);
                            }
                            else
                            {
                                if (dragComponent.InactiveTargetAfterReleaseFalse && !dragComponent.Release && dragComponent.Target.Value != null)
                                {
                                    dragComponent.Target.Value.SetActive(false);
                                }

                                for (var iter = 0; iter < targets.Count; iter++)
                                {
                                    if (targets[iter] == null) continue;
                                    targets[iter].layer = layers[iter];
                                }
                            }

                            // Renderers reappear only if the drag component is still active.
                            if (!dragComponent.RenderTouchObjectWhileDragging && dragComponent.Activate.Value)
                            {
                                foreach (Renderer renderer in dragComponent.Renderers)
                                {
                                    renderer.enabled = true;
                                }
                            }

                            for (var iter = 0; iter < rigidbodies.Count; iter++)
                            {
                                if (rigidbodies[iter] == null) continue;
                                rigidbodies[iter].isKinematic = false;
                            }


                            // Setting Target to null does not trigger the Target subscription,
                            // which filters out null.
                            dragComponent.Target.Value = null;

                            targets.Clear();
                            layers.Clear();
                        }).AddTo(Disposer).AddTo(dragComponent.Disposer);

                        return;
                    }
                }

                // Immediate release: physics returns at once and the Target stays where it was
                // dropped.
                for (var iter = 0; iter < rigidbodies.Count; iter++)
                {
                    if (rigidbodies[iter] == null) continue;
                    rigidbodies[iter].isKinematic = false;
                }

                // With Release true and DestroyTargetAfterReleaseTrue, or Release false and
                // DestroyTargetAfterReleaseFalse, the Target is destroyed. Otherwise its layers
                // are restored, and it is also deactivated when InactiveTargetAfterReleaseFalse is
                // set and it was not released.
                if (dragComponent.DestroyTargetAfterReleaseFalse && !dragComponent.Release)
                {
                    UnityEngine.Object.Destroy(dragComponent.Target.Value);
                }
                else if (dragComponent.DestroyTargetAfterReleaseTrue && dragComponent.Release)
                {
                    UnityEngine.Object.Destroy(dragComponent.Target.Value);
                }
                else
                {
                    if (dragComponent.InactiveTargetAfterReleaseFalse && !dragComponent.Release)
                    {
                        dragComponent.Target.Value.SetActive(false);
                    }

                    for (var iter = 0; iter < targets.Count; iter++)
                    {
                        if (targets[iter] == null) continue;
                        targets[iter].layer = layers[iter];
                    }
                }

                if (!dragComponent.RenderTouchObjectWhileDragging && dragComponent.Activate.Value)
                {
                    foreach (Renderer renderer in dragComponent.Renderers)
                    {
                        renderer.enabled = true;
                    }
                }

                // Clearing Target and both lists here leaves the closure state empty for the next
                // Target.
                dragComponent.Target.Value = null;

                targets.Clear();
                layers.Clear();
            }).AddTo(Disposer).AddTo(dragComponent.Disposer);



            // A ray from the camera through the pointer records the touched point as the drag's
            // start; on a miss the previous Position becomes StartPosition. dragOffset here is
            // left over from the last drag, because it is reset only when a drag begins.
            dragComponent.OnPointerDown.Where(a => dragComponent.Activate.Value).Subscribe(
                    (PointerEventData e) =>
                    {
                        // Projects the pointer onto the near clip plane and aims the ray from the
                        // camera position through that point.
                        var start = Camera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, Camera.nearClipPlane));
                        var ray = new Ray(Camera.transform.position, Vector3.Normalize(start - Camera.transform.position));

                        if (Physics.Raycast(ray, out hitInfo, dragComponent.MaxDistance, dragAndReleaseMask))
                        {
                            dragComponent.Position = hitInfo.point + dragOffset;
                        }

                        dragComponent.StartPosition = dragComponent.Position;
                    }).AddTo(Disposer).AddTo(dragComponent.Disposer);

            // Records the screen start point and time for the tap test at pointer-up, and resets
            // the farthest distance the pointer has moved.
            dragComponent.OnBeginDrag.Where(a => dragComponent.Activate.Value).Subscribe(
                    (PointerEventData e) =>
                    {
                        dragComponent.StartDragPosition = e.position;
                        dragComponent.StartDragTime = Time.time;
                        dragComponent.MaxDragDistance = 0;

                        // This is the drag direction's angle above or below horizontal, in the
                        // range 0 to 90. A delta of (0,5) gives 90, (5,5) gives 45 and (5,0) gives
                        // 0; a zero delta normalizes to zero and gives 0.
                        var angle = Mathf.Abs(Mathf.Rad2Deg * Mathf.Asin(Vector2.Dot(e.delta.normalized, Vector2.up)));

                        // Dragging starts only when this angle is within the Angle range; the
                        // start data above is recorded either way.
                        if (angle >= dragComponent.Angle.MinValue && angle <= dragComponent.Angle.MaxValue)
                        {
                            dragComponent.TouchObject = e.pointerDrag;

                            dragComponent.Dragging.Value = true;
                            dragComponent.HitObject.Value = null;
                            dragComponent.Release = false;
                        }

                        // Makes the next OnDrag compute the grab offset again for the new drag.
                        dragAdjusted = false;
                        dragOffset = Vector3.zero;
                    })
                    .AddTo(Disposer).AddTo(dragComponent.Disposer);

            dragComponent.OnDrag.Where(a => dragComponent.Target.Value != null && dragComponent.Activate.Value).Subscribe(
                    (PointerEventData e) =>
                    {
                        var start = Camera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, Camera.nearClipPlane));
                        var ray = new Ray(Camera.transform.position, Vector3.Normalize(start - Camera.transform.position));

                        // Farthest distance in screen pixels from where the drag started;
                        // pointer-up uses it to tell a tap from a drag.
                        dragComponent.MaxDragDistance = Mathf.Max(Vector2.Distance(dragComponent.StartDragPosition, e.position), dragComponent.MaxDragDistance);

                        if (Physics.Raycast(ray, out hitInfo, dragComponent.MaxDistance, dragAndReleaseMask))
                        {
                            dragComponent.Position = hitInfo.point + dragOffset;

                            // A hit on a release layer adds ReleaseOffset. With
                            // VerticleCheckRelease, a ray cast straight down from the shifted
                            // point must also hit releaseMask within MaxDistance before Release
                            // becomes true.
                            if (dragComponent.releaseMask.Contains(hitInfo.collider.gameObject.layer))
                            {
                                dragComponent.Position += dragComponent.ReleaseOffset;

                                if (dragComponent.VerticleCheckRelease)
                                {
                                    ray = new Ray(dragComponent.Position, Vector3.down);
                                    if (Physics.Raycast(ray, dragComponent.MaxDistance, dragComponent.releaseMask))
                                    {
                                        dragComponent.Release = true;
                                    }
                                    else
                                    {
                                        dragComponent.Release = false;
                                    }
                                }
                                else
                                {
                                    dragComponent.Release = true;
                                }
                            }
                            else
                            {
                                // Any other hit uses DragOffset and cancels Release; a miss leaves
                                // Position, Release and HitObject as they were.
                                dragComponent.Position += dragComponent.DragOffset;
                                dragComponent.Release = false;
                            }

                            dragComponent.HitObject.Value = hitInfo.collider.gameObject;

                            // Once per drag, this computes the offset between the Target's pivot
                            // and the visual point that should sit under the pointer.
                            if (!dragAdjusted && dragComponent.Target.Value != null)
                            {
                                dragAdjusted = true;

                                var rectTransform = dragComponent.Target.Value.transform;
                                // Bounds come from the Target's own renderer if it has one.
                                // Otherwise they use the child renderers other than particle
                                // renderers, and with none at all they stay at the origin with
                                // zero size.
                                var referenceRenderer = rectTransform.GetComponent<Renderer>();
                                var renderers = rectTransform.GetComponentsInChildren<Renderer>().Where(r => r.GetType() != typeof(ParticleSystemRenderer)).ToArray();
                                var bounds = new Bounds();

                                if (referenceRenderer != null)
                                {
                                    bounds.center = referenceRenderer.bounds.center;
                                    bounds.size = referenceRenderer.bounds.size;
                                }
                                else if (renderers.Length > 0)
                                {
                                    // Starts from the average child center with zero size, then
                                    // grows to enclose every child's bounds.
                                    bounds.center = new Vector3(renderers.Average(r => r.bounds.center.x), renderers.Average(r => r.bounds.center.y),
                                            renderers.Average(r => r.bounds.center.z));

                                    renderers.Select(r => r.bounds).ForEachRun(b => bounds.Encapsulate(b));
                                }

                                var center = bounds.center;

                                // DragScreenOffset is measured in half the box's on-screen size.
                                // The 8 corners are projected and sorted by x then y, and the
                                // first and last corners give the spans. A box seen head-on over
                                // viewport x 0.4 to 0.6 and y 0.3 to 0.5 gives (0.1, 0.1), so an
                                // offset of (0,1) moves the anchor to its top edge.
                                if (dragComponent.DragScreenOffset != Vector2.zero)
                                {
                                    var array = new Vector3[8];
                                    array[0] = Camera.WorldToViewportPoint(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z));
                                    array[1] = Camera.WorldToViewportPoint(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z));
                                    array[2] = Camera.WorldToViewportPoint(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z));
                                    array[3] = Camera.WorldToViewportPoint(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z));
                                    array[4] = Camera.WorldToViewportPoint(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z));
                                    array[5] = Camera.WorldToViewportPoint(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z));
                                    array[6] = Camera.WorldToViewportPoint(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z));
                                    array[7] = Camera.WorldToViewportPoint(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z));

                                    array = array.OrderBy(v => v.x).ThenBy(v => v.y).ToArray();

                                    var boundsVpDelta = new Vector2(array.LastOrDefault().x - array.FirstOrDefault().x, array.LastOrDefault().y - array.FirstOrDefault().y) * 0.5f;

                                    var vpCenter = Camera.WorldToViewportPoint(bounds.center);

                                    // Viewport z keeps the center's depth, so the shifted point
                                    // converts back to world space at the same distance from the
                                    // camera.
                                    vpCenter += new Vector3(
                                            dragComponent.DragScreenOffset.x * boundsVpDelta.x,
                                            dragComponent.DragScreenOffset.y * boundsVpDelta.y,
                                            0);

                                    center = Camera.ViewportToWorldPoint(vpCenter);
                                }

                                // Offset from the anchor to the pivot; Position is recomputed at
                                // once so this first drag frame already uses it, without the
                                // release or drag offset.
                                dragOffset = rectTransform.position - center;

                                dragComponent.Position = hitInfo.point + dragOffset;
                            }
                        }

                        // The Target follows Position even on frames where the ray misses, keeping
                        // it at the last position.
                        if (dragComponent.Target.Value != null)
                        {
                            dragComponent.Target.Value.transform.position = dragComponent.Position;
                        }
                    })
                    .AddTo(Disposer).AddTo(dragComponent.Disposer);

            // End-drag or disable clears Dragging; if Dragging is already false, ReactiveProperty
            // does not notify and nothing runs.
            dragComponent.OnEndDrag
                    .Select(_ => true)
                    .Merge(dragComponent.OnDisable.Select(_ => true))
                    .Subscribe(a => dragComponent.Dragging.Value = false)
                    .AddTo(Disposer).AddTo(dragComponent.Disposer);

            // Pointer-up first resets Position to the start point recorded at pointer-down.
            dragComponent.OnPointerUp.Where(a => dragComponent.Target.Value != null && dragComponent.Activate.Value).Subscribe(
                    e =>
                    {
                        dragComponent.Position = dragComponent.StartPosition;
                        dragComponent.StartPosition = dragComponent.Position;

                        // A tap is no drag at all, or a drag shorter than 15 pixels that lasted at
                        // most 1 second; moving 10 pixels in 0.5 seconds counts, 20 pixels does
                        // not.
                        if (!e.dragging || (e.dragging && dragComponent.MaxDragDistance < 15 && Time.time - dragComponent.StartDragTime <= 1))
                        {
                            // Tap placement casts through the screen center, not the pointer,
                            // against release layers plus the input anchor layer.
                            var end = Camera.ScreenToWorldPoint(new Vector3(0.5f * Screen.width, 0.5f * Screen.height, Camera.nearClipPlane));
                            var ray = new Ray(Camera.transform.position, Vector3.Normalize(end - Camera.transform.position));

                            var numHits = Physics.RaycastNonAlloc(ray, raycastHits, dragComponent.MaxDistance,
                                    dragComponent.releaseMask | (1 << LayerUtilities.InputAnchorLayer));

                            if (numHits > 0)
                            {
                                // Hits are visited in buffer order. Each non-anchor hit moves the
                                // Target to its point and marks it released, while the first
                                // anchor hit places it and stops the loop.
                                for (var iter = 0; iter < numHits; iter++)
                                {
                                    var inputAnchorComponent = raycastHits[iter].collider.GetComponent<InputAnchorComponent>();

                                    if (inputAnchorComponent != null)
                                    {
                                        var position = inputAnchorComponent.InputAnchor.position;

                                        // With a positive Radius the Target lands at a random
                                        // point in a circle of that radius on the X/Z plane, plus
                                        // a Y spread; with radius 2, a circle sample of (0.5,
                                        // -0.25) adds 1 to x and -0.5 to z. Otherwise each axis
                                        // gets its own random spread.
                                        if (inputAnchorComponent.Radius > 0)
                                        {
                                            var randomXyInCircle = UnityEngine.Random.insideUnitCircle * inputAnchorComponent.Radius;

                                            position.x += randomXyInCircle.x;
                                            position.z += randomXyInCircle.y;

                                            position.y += Random.Range(inputAnchorComponent.SpreadY.MinValue, inputAnchorComponent.SpreadY.MaxValue);
                                        }
                                        else
                                        {
                                            position += new Vector3(
                                                    Random.Range(inputAnchorComponent.SpreadX.MinValue, inputAnchorComponent.SpreadX.MaxValue),
                                                    Random.Range(inputAnchorComponent.SpreadY.MinValue, inputAnchorComponent.SpreadY.MaxValue),
                                                    Random.Range(inputAnchorComponent.SpreadZ.MinValue, inputAnchorComponent.SpreadZ.MaxValue));
                                        }

                                        dragComponent.Target.Value.transform.position = position;

                                        var rigidBodies = dragComponent.Target.Value.GetComponentsInChildren<Rigidbody>();

                                        // When there is more than one rigidbody, each one is
                                        // scattered around the anchor on its own; a single body
                                        // keeps the Target's placement.
                                        if (rigidBodies.Length > 1)
                                        {
                                            foreach (var rb in rigidBodies)
                                            {
                                                position = inputAnchorComponent.InputAnchor.position;

                                                if (inputAnchorComponent.Radius > 0)
                                                {
                                                    var randomXyInCircle = UnityEngine.Random.insideUnitCircle * inputAnchorComponent.Radius;

                                                    position.x += randomXyInCircle.x;
                                                    position.z += randomXyInCircle.y;

                                                    position.y += Random.Range(inputAnchorComponent.SpreadY.MinValue, inputAnchorComponent.SpreadY.MaxValue);
                                                }
                                                else
                                                {
                                                    position += new Vector3(
                                                            Random.Range(inputAnchorComponent.SpreadX.MinValue, inputAnchorComponent.SpreadX.MaxValue),
                                                            Random.Range(inputAnchorComponent.SpreadY.MinValue, inputAnchorComponent.SpreadY.MaxValue),
                                                            Random.Range(inputAnchorComponent.SpreadZ.MinValue, inputAnchorComponent.SpreadZ.MaxValue));
                                                }

                                                rb.transform.position = position;
                                            }
                                        }

                                        dragComponent.Release = true;

                                        break;
                                    }
                                    else
                                    {
                                        dragComponent.Target.Value.transform.position = raycastHits[iter].point;
                                        dragComponent.Release = true;
                                    }
                                }
                            }
                            else
                            {
                                // Nothing under the screen center means a tap does not release the
                                // Target.
                                dragComponent.Release = false;
                            }
                        }

                        // Force-notifying runs the release subscription even when Dragging was
                        // already false, as after a tap with no drag.
                        dragComponent.Dragging.SetValueAndForceNotify(false);
                    }).AddTo(Disposer).AddTo(dragComponent.Disposer);

            // Marks the component as fully wired.
            dragComponent.IsReady.Value = true;
        }).AddTo(Disposer);
    }
}
