/*
 * Turns pointer drags on an inventories container, and on its inventories' draggable items and
 * enablers, into movement of a lead inventory. Edges are handled according to the Elastic, Clamped
 * or Unrestricted movement type, and content keeps moving with inertia after release. Each
 * container added to the group gets its own closure state: positions, deltas, velocities and a
 * tweener. The event handlers accumulate a targetPosition, and a LateUpdate loop applies it to the
 * lead inventory, copies that local position to every inventory, then resets it to zero.
 * GetPosition projects the pointer into world space, CalculateOffset measures how far content
 * bounds fall short of view bounds, and RubberDelta damps overstretch.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using Zenject;
using DG.Tweening;

public class SwipeInventorySystem : SystemBehaviour
{
    [Inject]
    public StreamSystem StreamSystem { get; set; }

    private Camera MainCamera;

    private IGroup inventoriesContainers;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        inventoriesContainers = CreateGroup(typeof(InventoriesContainerComponent), typeof(DragComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // MainCamera stays null until this emits; GetPosition in plane mode needs it.
        StreamSystem.CameraReady.Subscribe(entity =>
        {
            MainCamera = entity.GetComponent<Camera>();
        }).AddTo(Disposer);

        // Containers with no inventories are skipped, which also keeps Inventories.First() in the
        // update loop from running on an empty list.
        inventoriesContainers.OnAdd().Where(entity => entity.GetComponent<InventoriesContainerComponent>().Inventories.Any()).Subscribe(entity =>
        {
            var inventoriesContainer = entity.GetComponent<InventoriesContainerComponent>();

            // These locals are per-container state shared by all the handlers below.
            var currentPosition = Vector3.zero;
            var startPosition = Vector3.zero;
            var contentStartPosition = Vector3.zero;
            var previousPosition = Vector3.zero;
            var targetPosition = Vector3.zero;

            var currentDelta = Vector3.zero;
            var previousDelta = Vector3.zero;
            var averageDelta = Vector3.zero;

            var inertiaVelocity = Vector3.zero;
            var currentVelocity = Vector3.zero;
            var stoppedVelocity = Vector3.zero;
            var inertiaTimerDisposer = (IDisposable)null;
            var inertiaTweener = (Tweener)null;

            // Each stream starts with the container's own events; the children's events are merged
            // in below.
            var pointerDown = inventoriesContainer.OnPointerDownAsObservable();
            var beginDrag = inventoriesContainer.OnBeginDragAsObservable();
            var drag = inventoriesContainer.OnDragAsObservable();
            var endDrag = inventoriesContainer.OnEndDragAsObservable();

            // Children are collected once, when the container is added; components created later
            // are not merged in.
            foreach (var inventory in inventoriesContainer.Inventories)
            {
                foreach (var enabler in inventory.GetComponentsInChildren<EnablerComponent>())
                {
                    pointerDown = pointerDown.Merge(enabler.OnPointerDownAsObservable());
                }

                foreach (var inventoryItem in inventory.GetComponentsInChildren<DragComponent>())
                {
                    pointerDown = pointerDown.Merge(inventoryItem.OnPointerDownAsObservable());
                    // An item's begin-drag passes only when the absolute scaled Asin of the drag
                    // direction's dot with up is below Angle.MinValue or above Angle.MaxValue. For
                    // example, a purely sideways drag gives a dot of 0 and a value of 0, which
                    // passes whenever MinValue is above 0. Drags that fail never set IsDragging,
                    // so their drag events move nothing.
                    beginDrag = beginDrag.Merge(inventoryItem.OnBeginDragAsObservable().Where(e => Mathf.Abs(57.2957801818848f * Mathf.Asin(Vector2.Dot(e.delta.normalized, Vector2.up))) < inventoryItem.Angle.MinValue || Mathf.Abs(57.2957801818848f * Mathf.Asin(Vector2.Dot(e.delta.normalized, Vector2.up))) > inventoryItem.Angle.MaxValue));
                    drag = drag.Merge(inventoryItem.OnDragAsObservable());
                    endDrag = endDrag.Merge(inventoryItem.OnEndDragAsObservable());
                }
            }

            /* Drag Subscribe */
            beginDrag.Merge(drag).Merge(endDrag).Subscribe(e =>
            {
                // Keeps currentPosition at the latest pointer point, which the drag handler
                // compares with previousPosition.
                currentPosition = GetPosition(e, MainCamera, inventoriesContainer);

            }).AddTo(inventoriesContainer.Disposer).AddTo(Disposer);

            /* PointerDown Subscribe */
            pointerDown.Subscribe(e =>
            {
                // A new press stops any inertia still running.
                if (inertiaTweener != null) inertiaTweener.Kill();
                if (inertiaTimerDisposer != null) inertiaTimerDisposer.Dispose();

                currentPosition = GetPosition(e, MainCamera, inventoriesContainer);
                previousPosition = currentPosition;
                // Zeroing the accumulated motion keeps a tap from replaying old deltas or inertia.
                targetPosition = currentDelta = previousDelta = averageDelta = inertiaVelocity = currentVelocity = Vector3.zero;

            }).AddTo(Disposer).AddTo(inventoriesContainer.Disposer);

            /* BeginDrag Subscribe */
            beginDrag.Subscribe(e =>
            {
                // These anchors let the Elastic branch recompute the position from the drag start
                // rather than summing steps.
                contentStartPosition = inventoriesContainer.LeadInventory.transform.position;
                startPosition = GetPosition(e, MainCamera, inventoriesContainer);
                // IsDragging gates the drag and end-drag handlers below.
                inventoriesContainer.IsDragging.Value = true;

            }).AddTo(Disposer).AddTo(inventoriesContainer.Disposer);

            /* Drag Subscribe */
            drag.Where(a => inventoriesContainer.IsDragging.Value).Subscribe(e =>
            {
                // Adds the world movement since the last drag event, converted into the lead
                // inventory's local space.
                targetPosition += inventoriesContainer.LeadInventory.transform.InverseTransformVector(currentPosition - previousPosition);

                if (inventoriesContainer.MovementType == MovementType.Elastic)
                {
                    // Elastic mode replaces the accumulated target. It moves the start position by
                    // the pointer's offset, pushes it back inside the view with the
                    // CalculateOffset correction, then subtracts a rubber amount so content can
                    // still be pulled past an edge, though only by part of the distance.
                    var offsetPosition = GetPosition(e, MainCamera, inventoriesContainer) - startPosition;
                    var position = contentStartPosition + offsetPosition;

                    var offset = CalculateOffset(inventoriesContainer, position - inventoriesContainer.LeadInventory.transform.position);
                    position += offset;

                    if (offset.x != 0) position.x -= RubberDelta(offset.x, inventoriesContainer.ViewBounds.size.x);
                    if (offset.y != 0) position.y -= RubberDelta(offset.y, inventoriesContainer.ViewBounds.size.y);

                    targetPosition = inventoriesContainer.LeadInventory.transform.InverseTransformVector(position - inventoriesContainer.LeadInventory.transform.position);
                }

                // averageDelta, the mean of the last two deltas, becomes the release velocity.
                currentDelta = currentPosition - previousPosition;
                averageDelta = (currentDelta + previousDelta) / 2;

                previousPosition = currentPosition;
                previousDelta = currentDelta;

            }).AddTo(Disposer).AddTo(inventoriesContainer.Disposer);

            /* EndDrag Subscribe */
            endDrag.Where(a => inventoriesContainer.IsDragging.Value).Subscribe(e =>
            {
                inventoriesContainer.IsDragging.Value = false;

                // The release velocity is the last averaged world delta, in lead-local space,
                // scaled by IntertiaMultiplier.
                inertiaVelocity = inventoriesContainer.IntertiaMultiplier * inventoriesContainer.LeadInventory.transform.InverseTransformVector(averageDelta);

                // The tween runs a value from inertiaVelocity to zero over 2 seconds with OutExpo,
                // and each step adds the current value to targetPosition. Because LateUpdate
                // consumes and resets that target every frame, content glides with falling speed.
                inertiaTweener = DOTween.To(() => inertiaVelocity, setter => targetPosition += setter, stoppedVelocity, 2);
                inertiaTweener.SetEase(Ease.OutExpo);

            }).AddTo(inventoriesContainer.Disposer).AddTo(Disposer);

            /* Update Subscribe */
            Observable.EveryLateUpdate().Subscribe(a =>
            {
                // The lead inventory defaults to the first inventory when unset.
                if (inventoriesContainer.LeadInventory == null) inventoriesContainer.LeadInventory = inventoriesContainer.Inventories.First();

                if (inventoriesContainer.MovementType == MovementType.Elastic)
                {
                    // Spring-back runs only after release: SmoothDamp eases the lead inventory
                    // toward the in-bounds position over Elasticity, carrying currentVelocity
                    // between frames.
                    if (!inventoriesContainer.IsDragging.Value)
                    {
                        var offset = CalculateOffset(inventoriesContainer, Vector3.zero);

                        if (offset != Vector3.zero)
                        {
                            var position = Vector3.SmoothDamp(inventoriesContainer.LeadInventory.transform.position, inventoriesContainer.LeadInventory.transform.position + offset, ref currentVelocity, inventoriesContainer.Elasticity);

                            targetPosition = inventoriesContainer.LeadInventory.transform.InverseTransformVector(position - inventoriesContainer.LeadInventory.transform.position);

                            inertiaTweener.Kill();
                            inertiaTweener = null;
                        }
                    }
                }
                else if (inventoriesContainer.MovementType == MovementType.Clamped)
                {
                    // Clamped mode tests the pending target itself and trims it by the offset, so
                    // content stops at the edge and inertia ends there.
                    var offset = CalculateOffset(inventoriesContainer, targetPosition);
                    targetPosition += offset;

                    if (offset != Vector3.zero)
                    {
                        inertiaTweener.Kill();
                        inertiaTweener = null;
                    }
                }

                // The lead inventory moves first, then every inventory is set to its local
                // position.
                SetContentAnchoredPosition(inventoriesContainer, inventoriesContainer.LeadInventory.transform.localPosition + targetPosition);
                foreach (var inventory in inventoriesContainer.Inventories)
                {
                    inventory.transform.localPosition = inventoriesContainer.LeadInventory.transform.localPosition;

                    if (inventoriesContainer.MovementType == MovementType.Unrestricted)
                    {
                        // When an inventory drifts more than one spacing from OriginalPosition,
                        // ColumnRow is force-notified so repeated values still emit. Example:
                        // OriginalPosition.x 0, Spacing.x 1.5, local x -2 gives -2 < -1.5, so left
                        // is sent. On y, being below sends up.
                        if (inventory.transform.localPosition.x < inventory.OriginalPosition.x - Mathf.Abs(inventory.Spacing.Value.x)) inventory.ColumnRow.SetValueAndForceNotify(Vector3.left);
                        else if (inventory.transform.localPosition.x > inventory.OriginalPosition.x + Mathf.Abs(inventory.Spacing.Value.x)) inventory.ColumnRow.SetValueAndForceNotify(Vector3.right);

                        if (inventory.transform.localPosition.y < inventory.OriginalPosition.y - Mathf.Abs(inventory.Spacing.Value.y)) inventory.ColumnRow.SetValueAndForceNotify(Vector3.up);
                        else if (inventory.transform.localPosition.y > inventory.OriginalPosition.y + Mathf.Abs(inventory.Spacing.Value.y)) inventory.ColumnRow.SetValueAndForceNotify(Vector3.down);
                    }
                }

                // Each frame applies only the movement accumulated since the last frame.
                targetPosition = Vector3.zero;

            }).AddTo(inventoriesContainer.Disposer).AddTo(Disposer);

        }).AddTo(Disposer);
    }

    /// <summary>
    /// worldPosition mode uses the raycast hit. Otherwise a camera ray through the screen point is
    /// intersected with the plane through the lead inventory, facing along its forward. A ray that
    /// misses the plane gives Vector3.zero.
    /// </summary>
    private Vector3 GetPosition(PointerEventData e, Camera camera, InventoriesContainerComponent inventoriesContainer)
    {
        var position = Vector3.zero;

        if (inventoriesContainer.PointerType == PointerType.worldPosition)
        {
            position = e.pointerCurrentRaycast.worldPosition;
        }
        else
        {
            var plane = new Plane(inventoriesContainer.LeadInventory.transform.forward, inventoriesContainer.LeadInventory.transform.position);
            var ray = camera.ScreenPointToRay(new Vector3(e.position.x, e.position.y, camera.nearClipPlane));

            var distance = 0f;
            if (plane.Raycast(ray, out distance))
            {
                position = ray.origin + ray.direction * distance;
            }
            else
            {
                position = Vector3.zero;
            }
        }

        return position;
    }

    /// <summary>
    /// Returns the shift that brings content edges back to the view edges after moving content by
    /// delta, on enabled axes only. Example: viewMin.x -5 and shifted contentMin.x -3 leave a gap
    /// on the left, so offset.x is -5 - (-3) = -2. Horizontal tests the min edge first; vertical
    /// tests the max edge first.
    /// </summary>
    private Vector3 CalculateOffset(InventoriesContainerComponent container, Vector3 delta)
    {
        Vector3 offset = Vector3.zero;

        if (container.MovementType == MovementType.Unrestricted || container.MovementType == MovementType.Unrestricted) return offset;

        var viewBoundsCenter = container.transform.TransformPoint(container.ViewBounds.center);
        var contentBoundsCenter = container.LeadInventory.transform.TransformPoint(container.LeadInventory.ContentBounds.center);

        var viewMin = viewBoundsCenter - container.ViewBounds.extents;
        var viewMax = viewBoundsCenter + container.ViewBounds.extents;

        var contentMin = contentBoundsCenter - container.LeadInventory.ContentBounds.extents;
        var contentMax = contentBoundsCenter + container.LeadInventory.ContentBounds.extents;

        if (container.Horizontal)
        {
            contentMin.x += delta.x;
            contentMax.x += delta.x;

            if (contentMin.x > viewMin.x)
                offset.x = viewMin.x - contentMin.x;
            else if (contentMax.x < viewMax.x)
                offset.x = viewMax.x - contentMax.x;
        }

        if (container.Vertical)
        {
            contentMin.y += delta.y;
            contentMax.y += delta.y;

            if (contentMax.y < viewMax.y)
                offset.y = viewMax.y - contentMax.y;
            else if (contentMin.y > viewMin.y)
                offset.y = viewMin.y - contentMin.y;
        }

        return offset;
    }

    /// <summary>
    /// Example: overStretching 100 and viewSize 200 give 100*0.55/200 = 0.275, then 1 - 1/1.275 ≈
    /// 0.216, times 200 ≈ 43.1 with a positive sign. The result grows more slowly than the
    /// overstretch and never reaches viewSize.
    /// </summary>
    private float RubberDelta(float overStretching, float viewSize)
    {
        return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
    }

    /// <summary>
    /// Keeps z, and any axis whose scrolling is disabled, at the current value, and writes the
    /// transform only when the position changed.
    /// </summary>
    private void SetContentAnchoredPosition(InventoriesContainerComponent container, Vector3 position)
    {
        position.z = container.LeadInventory.transform.localPosition.z;

        if (!container.Horizontal) position.x = container.LeadInventory.transform.localPosition.x;
        if (!container.Vertical) position.y = container.LeadInventory.transform.localPosition.y;

        if (position != container.LeadInventory.transform.localPosition)
        {
            container.LeadInventory.transform.localPosition = position;
        }
    }
}
