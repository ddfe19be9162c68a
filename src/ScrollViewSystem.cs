/*
 * Makes each scroll view's content loop around. For every entity with a ScrollViewComponent and a
 * ScrollRect, the grid layout is switched off and the children are then repositioned by hand.
 * Drags that start on a child reach the ScrollRect only when they are steep, while drags on the
 * ScrollRect itself pass straight through. Every drag event, and every change of the velocity
 * after release, runs one wrap check. That check moves the end child to the opposite side and
 * rotates the first and last indices held in the closure.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class ScrollViewSystem : SystemBehaviour
{
    IGroup ScrollViewEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        ScrollViewEntities = CreateGroup(typeof(ScrollViewComponent), typeof(ScrollRect));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Everything declared below lives in this closure, so each added entity gets its own copy.
        // Each subscription ends when either the system's Disposer or the component's Disposer is
        // disposed.
        ScrollViewEntities.OnAdd().Subscribe(entity => {
            var scrollViewComponent = entity.GetComponent<ScrollViewComponent>();
            var scrollRect = entity.GetComponent<ScrollRect>();

            // Cache
            var velocity = new Vector2ReactiveProperty();
            // These are the sibling indices of the children at the start and end of the loop.
            // Sibling order never changes, only positions do. The content needs at least one
            // child, since child 0 is read at once.
            var firstIndex = 0;
            var lastIndex = scrollRect.content.childCount - 1;
            // Child 0's size is used as the size of every cell when judging how far the first
            // child may pass the start.
            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scrollRect.content.GetChild(firstIndex));
            var cellLocalWorldSize = bounds.size;

            // Each child's streams are merged into these below, so the wrap check sees drags begun
            // anywhere in the content.
            var onBeginDrag = scrollRect.OnBeginDragAsObservable();
            var onDrag = scrollRect.OnDragAsObservable();
            var onEndDrag = scrollRect.OnEndDragAsObservable();

            // The grid is switched off so that hand-set anchoredPositions are not laid out again.
            // Its cellSize and spacing are still read as the step between cells.
            scrollViewComponent.GridLayoutGroup.enabled = false;

            for (int i = 0; i < scrollRect.content.childCount; i++)
            {
                // Marks that this child's current drag was accepted, so only that gesture's drag
                // and end events are forwarded.
                var swipe = false;

                var childOnBeginDrag = scrollRect.content.GetChild(i).OnBeginDragAsObservable();
                var childOnDrag = scrollRect.content.GetChild(i).OnDragAsObservable();
                var childOnEndDrag = scrollRect.content.GetChild(i).OnEndDragAsObservable();

                onBeginDrag = onBeginDrag.Merge(childOnBeginDrag);
                onDrag = onDrag.Merge(childOnDrag);
                onEndDrag = onEndDrag.Merge(childOnEndDrag);

                // The drag's angle from horizontal must exceed 60 degrees. A delta of (1,1) gives
                // 45 degrees and is dropped, while (0.2,1) gives about 79 degrees and is
                // forwarded.
                childOnBeginDrag
                    .Where(e =>
                    {
                        // Vertical
                        return Mathf.Abs(Mathf.Rad2Deg * Mathf.Asin(Vector2.Dot(e.delta.normalized, Vector2.up))) > 60.0f;
                    })
                    .Subscribe(e =>
                    {
                        swipe = true;
                        scrollRect.OnBeginDrag(e);
                    })
                    .AddTo(Disposer)
                    .AddTo(scrollViewComponent.Disposer);

                childOnDrag
                    .Where(_ => swipe)
                    .Subscribe(scrollRect.OnDrag)
                    .AddTo(Disposer)
                    .AddTo(scrollViewComponent.Disposer);

                childOnEndDrag
                    .Where(_ => swipe)
                    .Subscribe(e =>
                    {
                        swipe = false;
                        scrollRect.OnEndDrag(e);
                    })
                    .AddTo(Disposer)
                    .AddTo(scrollViewComponent.Disposer);
            }

            // Each release feeds the ScrollRect's velocity into the shared property until its
            // magnitude falls to 1 or less.
            onEndDrag
                .Subscribe(unused =>
                {
                    scrollRect
                    .ObserveEveryValueChanged(sr => sr.velocity)
                    .TakeWhile(v => v.magnitude > 1.0f)
                    .DoOnCompleted(() => {
                        // Move content back to viewport so deacceleration follows viewport
                        var diff = scrollRect.content.anchoredPosition - scrollRect.viewport.anchoredPosition;
                        // The children shift by the same diff the content loses, so nothing moves
                        // on screen.
                        scrollRect.content.anchoredPosition = scrollRect.viewport.anchoredPosition;
                        for (int i = 0; i < scrollRect.content.childCount; i++)
                        {
                            (scrollRect.content.GetChild(i) as RectTransform).anchoredPosition += diff;
                        }
                        // Velocity is zeroed so the ScrollRect stops gliding after the reset.
                        scrollRect.velocity = Vector2.zero;
                    })
                    .Subscribe(v => velocity.Value = v)
                    .AddTo(Disposer)
                    .AddTo(scrollViewComponent.Disposer);
                })
                .AddTo(Disposer)
                .AddTo(scrollViewComponent.Disposer);

            // Merging in distinct velocity values keeps the wrap check running during free
            // deceleration, not only while dragging.
            onBeginDrag
                .Select(_ => true)
                .Merge(onDrag.Select(_ => true))
                .Merge(onEndDrag.Select(_ => true))
                .Merge(velocity.DistinctUntilChanged().Select(_ => true))
                .Subscribe(_ =>
                {
                        // Simple circular content - If first game object is away from the content after drag then put it at the last index (the order is invalid)
                        var firstRectTransform = scrollRect.content.GetChild(firstIndex) as RectTransform;
                        // The position is measured in viewport local space, against the viewport's
                        // own origin.
                        var firstPosVP = scrollRect.viewport.InverseTransformPoint(firstRectTransform.position);
                        var lastRectTransform = scrollRect.content.GetChild(lastIndex) as RectTransform;

                        // This branch runs once the first child reaches the start edge, meaning x
                        // at or above 0 or y at or below 0. The last child is then placed one cell
                        // plus spacing before it, to the left or above. With four children, first
                        // 0 and last 3 become first 3 and last 2.
                        if ((scrollRect.horizontal && firstPosVP.x >= 0.0f) || (scrollRect.vertical && firstPosVP.y <= 0.0f))
                        {
                            firstIndex = lastIndex;
                            lastIndex = lastIndex > 0 ? lastIndex - 1 : scrollRect.content.childCount - 1;
                            // This quite cancel the gridlayout options but does nothing if one isn't using the gridlayout component
                            lastRectTransform.anchoredPosition = scrollRect.horizontal ? firstRectTransform.anchoredPosition - new Vector2(scrollViewComponent.GridLayoutGroup.cellSize.x, 0) - new Vector2(scrollViewComponent.GridLayoutGroup.spacing.x, 0):
                                                                                        firstRectTransform.anchoredPosition + new Vector2(0, scrollViewComponent.GridLayoutGroup.cellSize.y) + new Vector2(0, scrollViewComponent.GridLayoutGroup.spacing.y);
                        }
                        // The checking for the other side. We can use this if statement instead of applying vertical first and then if statement
                        else if ((scrollRect.horizontal && firstPosVP.x < -cellLocalWorldSize.x) || (scrollRect.vertical && firstPosVP.y > cellLocalWorldSize.y))
                        {
                            // This branch runs when the first child is more than a cell past the
                            // start. The first child then moves one step after the last child.
                            // With four children, first 0 and last 3 become first 1 and last 0.
                            lastIndex = firstIndex;
                            firstIndex = firstIndex < scrollRect.content.childCount - 1 ? firstIndex + 1 : 0;
                            firstRectTransform.anchoredPosition = scrollRect.horizontal ? lastRectTransform.anchoredPosition + new Vector2(scrollViewComponent.GridLayoutGroup.cellSize.x, 0) + new Vector2(scrollViewComponent.GridLayoutGroup.spacing.x, 0):
                                                                                          lastRectTransform.anchoredPosition - new Vector2(0, scrollViewComponent.GridLayoutGroup.cellSize.y) - new Vector2(0, scrollViewComponent.GridLayoutGroup.spacing.y);
                        }
                })
                .AddTo(Disposer)
                .AddTo(scrollViewComponent.Disposer);
        })
        .AddTo(Disposer);
    }
}
