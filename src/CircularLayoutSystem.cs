/*
 * Lays out the RectTransform children of every entity with a CircularLayoutComponent on a ring
 * around a center RectTransform. When an entity joins the group, the logic that positions the
 * children is subscribed to its component's rearrange command. Several triggers then execute that
 * command: a change in child count, a change in any child's sibling index, and a change of angle,
 * distance, offset, center or direction. A separate watcher counter-rotates the children against
 * the parent's local rotation. Each subscription is added to both the system's Disposer and the
 * component's Disposer, so it ends when either is disposed.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class CircularLayoutSystem : SystemBehaviour
{
    private IGroup CircularLayoutEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        CircularLayoutEntities = CreateGroup(typeof(CircularLayoutComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        CircularLayoutEntities.OnAdd()
            .Subscribe(entity =>
            {
                var circularLayout = entity.GetComponent<CircularLayoutComponent>();

                //--Sets the center's ancor position by spacing the children by the angle, offset, and distance
                circularLayout.rearrangeCommand.Where(_ => circularLayout.Center as RectTransform != null)
                    .Subscribe(_ =>
                    {
                        // Runs only when Center is a RectTransform. A child that is not a
                        // RectTransform is skipped but still uses up its index, so it leaves a gap
                        // on the ring.
                        for (int i = 0; i < circularLayout.transform.childCount; i++)
                        {
                            var child = circularLayout.transform.GetChild(i) as RectTransform;

                            if (child != null)
                            {
                                // Rotates the unit vector pointing left about the Y axis and reads
                                // its x and z as a 2D direction. With Angle 90, Offset 0 and
                                // IsClockwise true, child 0 gets (-1, 0) and child 1 gets (0, 1).
                                // With IsClockwise false, child 1 gets (0, -1) instead.
                                var pos = Quaternion.AngleAxis((!circularLayout.IsClockwise ? -1 : 1) * i * circularLayout.Angle + circularLayout.Offset, Vector3.up) * new Vector3(-1, 0, 0);
                                // The direction is scaled by Distance and added to the center's
                                // anchoredPosition, so a Distance of 100 puts child 1 in the
                                // example 100 units above the center.
                                child.anchoredPosition = (circularLayout.Center as RectTransform).anchoredPosition + circularLayout.Distance * new Vector2(pos.x, pos.z);
                            }
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(circularLayout.Disposer);

                //--Creates a rearrange call for every added child, and then disposes it when it's removed
                circularLayout.ObserveEveryValueChanged(x => x.transform.childCount)
                    .Subscribe(x =>
                    {
                        for (int i = 0; i < x; i++)
                        {
                            var child = circularLayout.transform.GetChild(i);

                            // Each child gets a watcher on its sibling index that re-runs the
                            // layout on a reorder. The watcher ends once the command can't
                            // execute, the child is destroyed or the child leaves this transform.
                            child.ObserveEveryValueChanged(y => y.GetSiblingIndex())
                                .TakeWhile(_ => circularLayout.rearrangeCommand.CanExecute.Value && child != null && child.IsChildOf(circularLayout.transform))
                                .Subscribe(a => circularLayout.rearrangeCommand.Execute())
                                .AddTo(Disposer)
                                .AddTo(circularLayout.Disposer);
                        }

                        // Also lays out once per count change, so added or removed children are
                        // placed even when no sibling index changed.
                        circularLayout.rearrangeCommand.Execute();
                    })
                    .AddTo(Disposer)
                    .AddTo(circularLayout.Disposer);


                //--Sets the childrens rotations based on the angle between them
                circularLayout.ObserveEveryValueChanged(x => x.transform.localEulerAngles)
                    .Subscribe(x =>
                    {
                        for (int i = 0; i < circularLayout.transform.childCount; i++)
                        {
                            var child = circularLayout.transform.GetChild(i) as RectTransform;

                            if (child != null)
                            {
                                // Each child takes the negated local Euler angles of the parent.
                                // With the parent at (0, 0, 30), each child is set to (0, 0, -30),
                                // which cancels a rotation about a single axis.
                                child.localEulerAngles = -x;
                            }
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(circularLayout.Disposer);

                //--Make no more of these observables, just merge!
                Observable.Merge(
                        circularLayout.angle.AsUnitObservable(),
                        circularLayout.distance.AsUnitObservable(),
                        circularLayout.offset.AsUnitObservable(),
                        circularLayout.center.AsUnitObservable(),
                        circularLayout.isClockwise.AsUnitObservable()
                        )
                    .Subscribe(_ =>
                    {
                        circularLayout.rearrangeCommand.Execute();
                    })
                    .AddTo(Disposer)
                    .AddTo(circularLayout.Disposer);

            }).AddTo(Disposer);
    }
}
