/*
 * Turns mouse button 0 input into drag and tap gestures that move or flip physics objects
 * belonging to entities with drag-tap and stage-toggle components. Nothing is wired until the
 * first camera entity appears, because every handler needs that camera for screen-to-world rays.
 * The per-frame mouse state is reduced to shared pointer and drag streams. Each drag-tap entity
 * then subscribes its own pointer-down, begin-drag, drag and pointer-up handlers to those streams.
 * These handlers share one closure per entity that holds the grabbed rigidbody, drag plane and
 * offsets between calls.
 */
using AlphaECS;
using System;
using System.Collections.Generic;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine;

public class DragTapSystem : SystemBehaviour
{
    /// <summary>
    /// Taken from the first entity added to the camera group. The ray and screen-point conversions
    /// in every entity handler use it.
    /// </summary>
    private Camera Camera;
    /// <summary>
    /// Also taken from that first camera entity. Its CameraTarget stream decides whether
    /// camera-tagged entities may be dragged or tapped.
    /// </summary>
    private CameraComponent CameraComponent;
    private IGroup Cameras;
    private IGroup DragTapEntities;
    
    /// <summary>
    /// Scratch buffer shared by all entities for the non-allocating box cast, so at most 100 hits
    /// are reported per cast.
    /// </summary>
    private RaycastHit[] raycastHits = new RaycastHit[100];

    /// <summary>
    /// Colliders with this tag are never added to the ignore list after a constrained drag is
    /// released.
    /// </summary>
    private const string ObjectRetrieverTag = "ObjectRetriever";
    
    public DragTapSystem() { }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DragTapEntities = CreateGroup(typeof(DragTapComponent), typeof(StageToggle));
        // Only the first camera entity added is used, through FirstOrDefault in OnEnable.
        Cameras = CreateGroup(typeof(Camera), typeof(CameraComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // FirstOrDefault takes a single camera entity, so OnDependenciesLoaded runs once per
        // enable, after both camera fields are set.
        Cameras.OnAdd().FirstOrDefault()
            .Subscribe(entity =>
            {
                Camera = entity.GetComponent<Camera>();
                CameraComponent = entity.GetComponent<CameraComponent>();

                OnDependenciesLoaded();
            })
            .AddTo(Disposer);
    }

    private void OnDependenciesLoaded()
    {
        var mouseDown = Observable.EveryUpdate()
            .Where(_ => Input.GetMouseButtonDown(0))
            .Select(_ => Input.mousePosition);

        var mouseUp = Observable.EveryUpdate()
            .Where(_ => Input.GetMouseButtonUp(0))
            .Select(_ => Input.mousePosition);

        // Screen position of the last press, kept to measure how far the pointer has moved since
        // then.
        var downPosition = Vector3.zero;

        var pointerPosition = new Vector3ReactiveProperty();
        var dragging = new BoolReactiveProperty();
        var pointerDown = new BoolReactiveProperty();
        // In screen pixels, compared against the distance from the press point.
        var dragThreshold = 2.5f;
        
        mouseDown.Subscribe(v =>
        {
            downPosition = v;
            pointerPosition.Value = v;
            pointerDown.Value = true;
        }).AddTo(Disposer);

        // Dragging is cleared before pointerDown, so an active drag ends before the pointer-up
        // handlers run.
        mouseUp.Subscribe(v =>
        {
            dragging.Value = false;
            pointerDown.Value = false;
        }).AddTo(Disposer);

        Observable.EveryUpdate()
            .Where(_ => pointerDown.Value)
            .Select(_ => Input.mousePosition)
            .Subscribe(v =>
            {
                // The check uses the previous frame's position, because pointerPosition is updated
                // only afterwards. Example: press at (100,100), next frame at (103,100) gives
                // distance 0, and the frame after gives 3 > 2.5, so dragging starts one frame
                // later than the movement.
                if (!dragging.Value && Vector3.Distance(pointerPosition.Value, downPosition) > dragThreshold)
                {
                    dragging.Value = true;
                }

                // Set after dragging may have become true, so OnBeginDrag subscribers see the
                // change first and set up the plane and offsets before this same update emits
                // OnDrag.
                pointerPosition.Value = v;
            }).AddTo(Disposer);

        // Each derived stream samples Input.mousePosition when it fires rather than passing the
        // property value along. DistinctUntilChanged turns the boolean states into edge events.
        var OnPointerDown = pointerDown.DistinctUntilChanged().Where(b => b).Select(_ => Input.mousePosition);
        var OnPointerUp = pointerDown.DistinctUntilChanged().Where(b => !b).Select(_ => Input.mousePosition);
        var OnBeginDrag = dragging.DistinctUntilChanged().Where(b => b).Select(_ => Input.mousePosition);
        var OnEndDrag = dragging.DistinctUntilChanged().Where(b => !b).Select(_ => Input.mousePosition);
        // Fires only while dragging and only when the sampled position actually changes.
        var OnDrag = pointerPosition.DistinctUntilChanged().Where(_ => dragging.Value).Select(_ => Input.mousePosition);

        // The subscription ends if an entity arrives while Camera is null. Each entity's setup
        // runs one frame after it is added.
        DragTapEntities.OnAdd()
            .TakeWhile(a => Camera != null)
            .DelayFrame(1)
            .Subscribe(entity =>
            {
                var viewComponent = entity.GetComponent<ViewComponent>();
                var dragTap = entity.GetComponent<DragTapComponent>();
                var toggle = entity.GetComponent<StageToggle>();
                // The following locals form per-entity state. The handlers below share them, from
                // the grab on pointer down through the release on pointer up.
                var hitInfo = new RaycastHit();
                var plane = new Plane();
                var move = Vector3.zero;
                Rigidbody targetRigidbody = null;
                Collider targetCollider = null;
                var targetBounds = new Bounds();
                var offset = Vector2.zero;
                var centerOffset = Vector3.zero;


                // If we can interact with object with a mouse or touch, add input events from hoverable object
                var canDragTap = true;
                var interactable = entity.GetComponent<InteractableComponent>();
                if (interactable != null)
                {
                    // IsSelected takes whichever of Dragging or Tapping changed most recently, so
                    // it follows both the drag and the flip gesture.
                    dragTap.Dragging.DistinctUntilChanged().Merge(dragTap.Tapping.DistinctUntilChanged())
                        .Subscribe(isInteracting =>
                    {
                        interactable.IsSelected.Value = isInteracting;
                    }).AddTo(Disposer).AddTo(dragTap.Disposer);
                }

                // If this is a camera towards this object, make sure we are the current camera to determine 
                // if we should allow drags and taps
                if (entity.HasComponent<CameraTagComponent>())
                {
                    var cameraTag = entity.GetComponent<CameraTagComponent>();
                    CameraComponent.CameraTarget.DistinctUntilChanged().Subscribe(ct =>
                            {
                                // Pointer gestures for this entity are allowed only while the
                                // camera target's type matches this entity's tag.
                                canDragTap = ct.Type == cameraTag.Tag;
                            })
                            .AddTo(Disposer)
                            .AddTo(viewComponent.Disposer)
                            .AddTo(CameraComponent.Disposer);
                }

                // Requiring a null Target blocks a new grab while a drag or flip on this entity is
                // still in progress.
                OnPointerDown.Where(_ => canDragTap && toggle.IsOn && dragTap.gameObject.activeInHierarchy &&
                                         dragTap.Target.Value == null && (dragTap.Drag || dragTap.Tap))
                    .Subscribe(v =>
                    {
                        Ray ray = Camera.ScreenPointToRay(v);
                        // The ray reaches at most 10 units and only hits layers in the entity's
                        // LayerMask. Any object on those layers can be picked, not just this
                        // entity's view.
                        if (Physics.Raycast(ray, out hitInfo, 10f, dragTap.LayerMask))
                        {
                    
                            // Rigidbody required so we can move the object with physics
                            if (hitInfo.rigidbody == null)
                            {
                                return;
                            }

                            // Determine if this is a kind of ingredient we are allowed to drag tap
                            if (hitInfo.rigidbody.transform.GetComponent<FoodTypeComponent>() == null)
                            {
                                return;
                            }

                            // Determine if this ingredient is one which we are allowed to drag around
                            if (hitInfo.rigidbody.transform.GetComponent<DraggableComponent>() == null)
                            {
                                return;
                            }
                    
                            // Determine if this ingredient is in a container with water, to prevent dragging until removed
                            var buoyancyComponent = hitInfo.rigidbody.transform.GetComponent<BuoyancyComponent>();
                            if (buoyancyComponent != null && buoyancyComponent.Water.Value != null)
                            {
                                return;
                            }

                            // Clicking, start dragging
                            targetRigidbody = hitInfo.rigidbody;
                            targetCollider = hitInfo.collider;
                        }
                    })
                    .AddTo(Disposer).AddTo(viewComponent.Disposer);

                OnBeginDrag.Where(_ => canDragTap && toggle.IsOn && dragTap.gameObject.activeInHierarchy &&
                                         targetRigidbody != null && targetCollider != null && dragTap.Drag)
                    .Subscribe(v =>
                    {
                        // Setting Target also keeps further pointer-down grabs out until release.
                        dragTap.Target.Value = targetRigidbody.transform;
                        
                        // Allow dragging along axis relative to the camera (vertical - up/down or horizontal - left/right)
                        var normal = Vector3.up;
                        if (dragTap.DragPlane == DragPlane.Vertical)
                        {
                            // The camera's forward direction, flattened onto the ground and
                            // reversed, gives a vertical plane facing the camera.
                            normal = Vector3.Normalize(-Vector3.ProjectOnPlane(Camera.transform.forward, Vector3.up));
                        }
                        
                        // Calculate where we will move the object along its axis agnostic the camera angle
                        plane = new Plane(normal, targetCollider.bounds.center);
                        
                        // Calculate where we raycasted when clicking, relative to where the object origin should go
                        var screenPosition = Camera.WorldToScreenPoint(targetCollider.bounds.center);
                        // Screen-space vector from the pointer to the collider's bounds center.
                        // Adding it to later pointer positions keeps the grab point fixed relative
                        // to the object.
                        offset = new Vector2(screenPosition.x,screenPosition.y) - new Vector2(v.x, v.y);
                        // Vector from the bounds center to the transform origin in the target's
                        // local space. It is converted back to world space on each move, so the
                        // offset stays correct if the object rotates.
                        centerOffset =
                            dragTap.Target.Value.InverseTransformVector(dragTap.Target.Value.position -
                                                                        targetCollider.bounds.center);

                        // Get the mesh renderer bounds of the object so that at any rotation we can determine its bounds in world boundaries
                        targetBounds = dragTap.Target.Value.GetComponentInChildren<MeshRenderer>().bounds;
                        // Kinematic, so physics does not fight the direct position writes made
                        // during the drag.
                        targetRigidbody.isKinematic = true;
                        dragTap.Dragging.Value = true;
                    }).AddTo(Disposer).AddTo(viewComponent.Disposer);
                
                OnDrag.Where(_ => canDragTap && toggle.IsOn && dragTap.gameObject.activeInHierarchy &&
                                  targetRigidbody != null && targetCollider != null && dragTap.Target.Value != null && dragTap.Drag)
                    .Subscribe(v =>
                    {
                        // Calculate top left corner of object
                        var screenPoint = new Vector2(v.x, v.y) + offset;

                        // From top left to center of our object, determine its new position relative to the movement
                        Ray ray = Camera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, Camera.nearClipPlane));
                        float distance = 0f;
                        // If the ray does not meet the plane, the object stays put, but the drag
                        // event below is still published.
                        if (plane.Raycast(ray, out distance))
                        {
                            var point = ray.origin + distance * ray.direction;
                            var constrainArea = dragTap.ConstrainArea;
                            
                            // Keep within the area
                            if (constrainArea != null)
                            {
                                // Clamping happens in the constraint area's local space, against
                                // its bounds extents reduced by the target's extents. Example: an
                                // area x extent of 2 and a target x extent of 0.5 clamp x to
                                // [-1.5, 1.5].
                                point = constrainArea.transform.InverseTransformPoint(point);

                                var x = point.x;
                                var y = point.y;
                                var z = point.z;

                                if (dragTap.DragPlane == DragPlane.Vertical)
                                {
                                    y = Mathf.Clamp(point.y, -constrainArea.bounds.extents.y + targetBounds.extents.y,
                                        constrainArea.bounds.extents.y - targetBounds.extents.y);

                                    // On a wall plane only one horizontal axis is clamped. The
                                    // wide-x case is chosen by comparing the area's x extent
                                    // against the area's z extent.
                                    if (constrainArea.bounds.extents.x > constrainArea.bounds.extents.z)
                                    {
                                        x = Mathf.Clamp(point.x, -constrainArea.bounds.extents.x + targetBounds.extents.x,
                                            constrainArea.bounds.extents.x - targetBounds.extents.x);
                                    }
                                    else
                                    {
                                        z = Mathf.Clamp(point.z, -constrainArea.bounds.extents.z + targetBounds.extents.z,
                                            constrainArea.bounds.extents.z - targetBounds.extents.z);
                                    }
                                }
                                else
                                {
                                    x = Mathf.Clamp(point.x, -constrainArea.bounds.extents.x + targetBounds.extents.x,
                                        constrainArea.bounds.extents.x - targetBounds.extents.x);
                                    z = Mathf.Clamp(point.z, -constrainArea.bounds.extents.z + targetBounds.extents.z,
                                        constrainArea.bounds.extents.z - targetBounds.extents.z);
                                }
                                // Get real world position again to set the target position.
                                point = new Vector3(x, y, z);
                                point = constrainArea.transform.TransformPoint(point);
                            }
                            // Constrain relative to objects in scene
                            else if (dragTap.ConstrainMask != 0)
                            {
                                // The box starts 1 unit above the target's bounds center and is
                                // swept 10 units downward against ConstrainMask layers, collecting
                                // the surfaces underneath.
                                var hits = Physics.BoxCastNonAlloc(targetCollider.bounds.center + new Vector3(0f, 1f, 0f),
                                    targetCollider.bounds.extents, Vector3.down, raycastHits, Quaternion.identity, 10f,
                                    dragTap.ConstrainMask);

                                // The target's own rigidbody is skipped in the loop, so at least
                                // two hits are needed for another surface to be considered.
                                if (hits >= 2)
                                {
                                    var nearestConstraint = float.NegativeInfinity;
                                    for (var i = 0; i < hits; i++)
                                    {
                                        // Skip the object we are moving
                                        if (raycastHits[i].rigidbody == targetRigidbody)
                                        {
                                            continue;
                                        }

                                        // Track the nearest ceiling (so we know how far to constrain)
                                        if(nearestConstraint < raycastHits[i].point.y)
                                        {
                                            // Keeps the highest hit point, which is the top
                                            // surface the object should rest on.
                                            nearestConstraint = raycastHits[i].point.y;
                                        }
                                    }

                                    // Only positive heights are applied. Surfaces at or below
                                    // world y 0 leave the plane's y unchanged.
                                    if (nearestConstraint > 0f)
                                    {
                                        // Lifts the center by half the target's height so it sits
                                        // on the surface. Example: top hit at y 0.8 with extent y
                                        // 0.2 gives 1.0.
                                        point.y = nearestConstraint + targetBounds.extents.y;
                                    }
                                }
                            }

                            // Converts the bounds-center position back into the transform's origin
                            // position.
                            point += dragTap.Target.Value.TransformVector(centerOffset);
                            // The last frame's displacement, which pointer up turns into a throw
                            // velocity.
                            move = point - dragTap.Target.Value.position;
                            dragTap.Target.Value.position = point;
                        }
                        
                        EventSystem.Publish(new DraggedIngredientEvent());
                    }).AddTo(Disposer).AddTo(viewComponent.Disposer);
                
                OnPointerUp.Where(_ => canDragTap && toggle.IsOn && dragTap.gameObject.activeInHierarchy &&
                                       targetRigidbody != null && targetCollider != null && (dragTap.Drag || dragTap.Tap))
                    .Subscribe(v =>
                    {
                        // Copied because targetRigidbody and targetCollider are cleared at the end
                        // of this handler, while the tweens and collision callbacks below run
                        // later.
                        var tempRigidbody = targetRigidbody;
                        var tempCollider = targetCollider;

                        // A tap is a release that never crossed the drag threshold, and only when
                        // no flip is already running.
                        if (dragTap.Tap && !dragTap.Dragging.Value && !dragTap.Tapping.Value)
                        {
                            dragTap.Target.Value = tempRigidbody.transform;
                            tempRigidbody.isKinematic = true;
                            dragTap.Tapping.Value = true;
                            var originalPosition = tempRigidbody.position;
                            var originalCenter = tempCollider.bounds.center;
                            var center = Vector3.zero;
                            var rotation = Vector3.right;
                            var max = dragTap.FlipPower;

                            rotation = UnityEngine.Random.Range(0, 2) == 0 ? Vector3.right : Vector3.forward;
                            var size = Mathf.Max(tempCollider.bounds.extents.x, Mathf.Max(tempCollider.bounds.extents.y, tempCollider.bounds.extents.z));
                            // Example: FlipPower 0.3 with a largest extent of 0.4 gives a rise of
                            // max(0.6, 0.3) = 0.6.
                            max = Mathf.Max(size * 1.5f, max);
                            
                            // Need to calculate a fake ceiling height to make sure we don't go up through ceiling
                            if (dragTap.Ceiling != null)
                            {
                                // Bottom of ceiling
                                var ceilingHeight = dragTap.Ceiling.bounds.center.y - dragTap.Ceiling.bounds.extents.y;
                                
                                // Bottom of thing we are going to tap
                                ceilingHeight -= size;
                                
                                // Relative to the original center
                                ceilingHeight -= originalCenter.y;
                                // Example: ceiling bottom at 3, size 0.5 and center y 1 give 1.5
                                // of headroom, so the rise is clamped to [0, 1.5]. A negative
                                // headroom becomes 0.
                                ceilingHeight = Mathf.Max(ceilingHeight, 0f);
                                
                                // By how much it can move
                                max = Mathf.Clamp(max, 0f, ceilingHeight);
                            }

                            // The flip axis is picked at random between right and forward, and so
                            // is its direction.
                            rotation *= UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;

                            center = originalCenter;
                            // Tweens the bounds center straight up over FlipDuration. The position
                            // is written so the collider center, not the transform origin, follows
                            // the tween.
                            DOTween.To(
                                    () => originalCenter,
                                    point =>
                                    {
                                        center = point;
                                        var positionOffset = tempRigidbody.transform.position -
                                                     tempCollider.bounds.center;
                                        tempRigidbody.transform.position = center + positionOffset;
                                    }, originalCenter + new Vector3(0f, max, 0f), dragTap.FlipDuration)
                                .OnComplete(() =>
                                {
                                    // Completing the rise tween restores physics and clears
                                    // Tapping and Target, so the object falls back and can be
                                    // grabbed again.
                                    tempRigidbody.isKinematic = false;
                                    dragTap.Tapping.Value = false;
                                    dragTap.Target.Value = null;
                                });
                            // A half turn over 75% of the duration, starting 12.5% in, so it
                            // finishes before the rise ends. Each rotation step re-pins the
                            // shifted collider center to the tweened center.
                            tempRigidbody.transform.DORotate(tempRigidbody.transform.eulerAngles + rotation * 180f,
                                    dragTap.FlipDuration * 0.75f)
                                .SetDelay(dragTap.FlipDuration * 0.125f)
                                .OnUpdate(() =>
                                {
                                    var positionOffset = tempRigidbody.transform.position - tempCollider.bounds.center;
                                    tempRigidbody.transform.position = center + positionOffset;
                                });
                        }
                        else if (dragTap.Drag && dragTap.Dragging.Value)
                        {
                            tempRigidbody.isKinematic = false;
                            // Frame displacement divided by frame time gives a throw velocity,
                            // capped at 3. Example: 0.05 moved in 0.016 s is about 3.1, clamped to
                            // 3.
                            var m = Vector3.ClampMagnitude((move / Time.deltaTime), 3f);
                            tempRigidbody.AddForce(m, ForceMode.VelocityChange);

                            // Ignore any collisions while dragging against objects which are not included in constrain mask
                            if (dragTap.ConstrainArea == null && dragTap.ConstrainMask != 0)
                            {
                                
                                IDisposable disposer = null;
                                List<Collider> ignoredColliders = new List<Collider>();
                                // disposer is assigned before any collision can arrive, so the
                                // callback can end its own subscription. Tying it to the rigidbody
                                // ends it when that object is destroyed.
                                disposer = tempRigidbody.OnCollisionEnterAsObservable()
                                    .TakeWhile(a => tempCollider != null)
                                    .Subscribe(collision =>
                                    {
                                        // Once our collider hits something in the constraint mask
                                        if (dragTap.ConstrainMask.Contains(collision.gameObject.layer))
                                        {
                                            // We no longer want to ignore collisions
                                            disposer.Dispose();
                                            // Every pair ignored during the fall is re-enabled,
                                            // skipping colliders that have since been destroyed.
                                            foreach (var ignoredCollider in ignoredColliders)
                                            {
                                                if (ignoredCollider != null)
                                                {
                                                    Physics.IgnoreCollision(tempCollider, ignoredCollider, false);
                                                }
                                            }
                                        }
                                        // Do not ignore collisions with object retriever, if constrained by ceiling, allow object to collide with top
                                        else if(collision.gameObject.tag != ObjectRetrieverTag)
                                        {
                                            // Hit a different object, so lets not collide with it
                                            Physics.IgnoreCollision(tempCollider, collision.collider, true);
                                            // Recorded so the ignore can be undone once the object
                                            // reaches a ConstrainMask layer.
                                            ignoredColliders.Add(collision.collider);
                                        }
                                    })
                                    .AddTo(Disposer)
                                    .AddTo(viewComponent.Disposer)
                                    .AddTo(tempRigidbody);
                            }
                        
                            dragTap.Dragging.Value = false;
                            dragTap.Target.Value = null;
                        }

                        // Cleared whether or not a tap or drag branch ran, so the next press must
                        // raycast a new target.
                        targetRigidbody = null;
                        targetCollider = null;
                    }
                ).AddTo(Disposer).AddTo(viewComponent.Disposer);

                // Stop any drag/physics when an item is placed in the object retriever
                EventSystem.OnEvent<ObjectRetrievalStarted>()
                    .Subscribe(a =>
                    {
                        // Clearing Target stops OnDrag from moving the object, because OnDrag
                        // requires a Target, and it lets a new pointer down through the filter.
                        // Dragging and kinematic state are left as they are.
                        dragTap.Target.Value = null;
                    })
                    .AddTo(Disposer).AddTo(viewComponent.Disposer);
            }).AddTo(Disposer);
    }
}
