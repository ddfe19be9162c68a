/*
 * Steers NavMesh walkers around things in their way. For each entity that joins the group, a
 * per-frame box cast fills the avoidance component's BlockAgent and BlockObstacle. Subscriptions
 * on those two values raise IsAvoiding or IsStopping, and subscriptions on those flags send the
 * agent sideways or halt it. Timers on both flags turn a stop that lasts too long into a detour,
 * and restart a detour that lasts too long. Every subscription is added to both the system's and
 * the entity view's Disposer, so it ends when either one is disposed.
 */
using AlphaECS.Unity;
using AlphaECS;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UniRx;
using System;

public class WalkingAvoidanceSystem : SystemBehaviour
{
    /// <summary>
    /// Entities with a view, walker data, avoidance settings and a NavMeshAgent; only these get the
    /// avoidance logic.
    /// </summary>
    private IGroup Walkers;

    public WalkingAvoidanceSystem()
    {
    }
    
    public override void Initialize(
        IEventSystem eventSystem, 
        IPoolManager poolManager, 
        GroupFactory groupFactory) 
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Walkers = CreateGroup(typeof(ViewComponent), typeof(WalkerComponent), typeof(WalkerAvoidanceComponent), typeof(UnityEngine.AI.NavMeshAgent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        Walkers.OnAdd().Subscribe(entity =>
        {
            var viewComponent = entity.GetComponent<ViewComponent>();
            var walker = entity.GetComponent<WalkerComponent>();
            var avoidance = entity.GetComponent<WalkerAvoidanceComponent>();
            var agent = entity.GetComponent<UnityEngine.AI.NavMeshAgent>();

            // The cast runs only while there is a target and the walker has not arrived, so
            // BlockAgent and BlockObstacle keep their last values while it pauses.
            Observable.EveryUpdate()
                .Where(_ => walker.Target.Value != null && !walker.HasArrived.Value)
                .Subscribe(x =>
                {
                    // Detect blockers
                    var hits = Physics.BoxCastAll(walker.transform.position,
                        new Vector3(agent.radius * 1.5f, agent.radius * 1.5f, 0),
                        walker.transform.forward,
                        Quaternion.identity,
                        avoidance.DetectionDistance,
                        LayerMaskUtilities.WalkingAvoidanceMask);

                    // The box has half extents of 1.5 agent radii in x and y and none in z,
                    // aligned to world axes by the identity rotation, so a radius of 0.5 gives a
                    // box 1.5 units wide and tall swept along the walker's forward. The walker's
                    // own transform is dropped so it never counts as its own blocker.
                    hits = hits.Where(r => r.transform != agent.transform).ToArray();

                    // If there are ANY obstacles in the way, don't walk.
                    // Otherwise, continue walking.
                    if (hits.Count() > 0)
                    {
                        // The first hit that carries an agent becomes BlockAgent; it clears only
                        // when no hit is an agent.
                        var blockingAgent = hits.Select(r => r.transform.GetComponentInChildren<NavMeshAgent>()).Where(a => a != null).FirstOrDefault();
                        if (blockingAgent != null)
                        {
                            avoidance.BlockAgent.Value = blockingAgent.transform;
                        }
                        else
                        {
                            avoidance.BlockAgent.Value = null;
                        }

                        var blockingObstacle = hits.Select(r => r.transform.GetComponentInChildren<NavMeshObstacle>()).FirstOrDefault();
                        if (blockingObstacle != null)
                        {
                            avoidance.BlockObstacle.Value = blockingObstacle.transform;
                        }
                        else
                        {
                            avoidance.BlockObstacle.Value = null;
                        }
                    }
                    else
                    {
                        // With nothing ahead both blockers are cleared, which the subscriptions
                        // below turn into IsStopping false.
                        avoidance.BlockAgent.Value = null;
                        avoidance.BlockObstacle.Value = null;
                    }
                })
                .AddTo(Disposer)
                .AddTo(viewComponent.Disposer);

            // DistinctUntilChanged comes before the active check, so a change that arrives while
            // the agent is inactive is dropped and is not replayed once the agent becomes active.
            avoidance.BlockAgent
                .DistinctUntilChanged()
                .Where(_ => agent.isActiveAndEnabled)
                .Subscribe(t =>
                {
                    if (t != null)
                    {
                        var otherAgent = t.GetComponent<NavMeshAgent>();
                        // In Unity a lower avoidancePriority number marks the more important
                        // agent, so this branch covers another agent of equal or higher
                        // importance.
                        if (otherAgent.avoidancePriority <= agent.avoidancePriority)
                        {
                            // Other agent won't yield.
                            // Avoid!
                            if (Vector3.Dot(t.forward, agent.transform.forward) < 0)
                            {
                                // A negative dot product means the two headings are more than 90
                                // degrees apart, as when meeting head-on, so the walker sidesteps
                                // instead of waiting.
                                avoidance.IsAvoiding.Value = true;
                            }

                            // If the other agent is in front of us, we need to stop.
                            else if (avoidance.transform.InverseTransformPoint(otherAgent.transform.position).z > 0)
                            {
                                // When both face roughly the same way, the walker waits only if
                                // the other agent lies ahead in its local space (positive z); if
                                // it is behind, nothing changes.
                                avoidance.IsStopping.Value = true;
                            }
                        }
                        else
                        {
                            // The other agent has a larger priority number, so this walker halts.
                            avoidance.IsStopping.Value = true;
                        }
                    }
                    else
                    {
                        // Losing the blocking agent releases any stop, including one raised by the
                        // obstacle check.
                        avoidance.IsStopping.Value = false;
                    }
                })
                .AddTo(Disposer)
                .AddTo(viewComponent.Disposer);

            avoidance.BlockObstacle.DistinctUntilChanged()
                .Where(_ => agent.isActiveAndEnabled)
                .Subscribe(t =>
                {
                    if (t != null)
                    {
                        // One per-frame check per obstacle, ending once BlockObstacle points
                        // elsewhere or the walker is already stopping.
                        Observable.EveryUpdate()
                            .TakeWhile(_ => avoidance.BlockObstacle.Value == t && !avoidance.IsStopping.Value)
                            .Subscribe(_ =>
                            {
                                // If the walker detects that we are going to hit the obstacle, stop walking.
                                var plane = new Plane(t.right, t.position);
                                // The plane runs through the obstacle with its right axis as
                                // normal. A stop needs the destination on the other side from the
                                // agent and the agent within 1.1 radii of the plane, which is 0.55
                                // units for a radius of 0.5.
                                if (plane.GetSide(agent.transform.position) != plane.GetSide(agent.destination) && Mathf.Abs(plane.GetDistanceToPoint(agent.transform.position)) < agent.radius * 1.1f)
                                {
                                    avoidance.IsStopping.Value = true;
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(viewComponent.Disposer);
                    }
                    else
                    {
                        avoidance.IsStopping.Value = false;
                    }
                })
                .AddTo(Disposer)
                .AddTo(viewComponent.Disposer);

            avoidance.IsAvoiding
                .DistinctUntilChanged()
                .Where(_ => agent.isActiveAndEnabled)
                .Subscribe(b =>
                {
                    if (b)
                    {
                        // Candidate sidestep points lie three radii left and right of the walker
                        // in its own space, which is 1.5 units to each side for a radius of 0.5.
                        var sideA = walker.transform.TransformPoint(new Vector3(-agent.radius * 3, 0, 0));
                        var sideB = walker.transform.TransformPoint(new Vector3(agent.radius * 3, 0, 0));
                        // The points are ordered by the length of their world positions, which is
                        // their distance from the world origin, so the point nearer the origin is
                        // tried first.
                        var sides = new Vector3[] { sideA, sideB }.OrderBy(v => v.magnitude).ToArray();

                        var sideToTake = walker.transform.position;
                        NavMeshHit hit;

                        // NavMesh.Raycast returns true when the straight path is blocked, so the
                        // first clear side wins. If both sides are blocked, the destination stays
                        // at the walker's own position and it holds still.
                        if (!NavMesh.Raycast(walker.transform.position, sides[0], out hit, NavMesh.AllAreas))
                        {
                            sideToTake = sides[0];
                        }
                        else if (!NavMesh.Raycast(walker.transform.position, sides[1], out hit, NavMesh.AllAreas))
                        {
                            sideToTake = sides[1];
                        }

                        agent.SetDestination(sideToTake);

                        // Stop avoiding once we are clear.
                        Observable.EveryUpdate()
                            .TakeWhile(_ => avoidance.IsAvoiding.Value)
                            .Subscribe(_ =>
                            {
                                // Avoidance ends when the blocking agent is gone or the sidestep
                                // point is within radius plus stopping distance.
                                if (avoidance.BlockAgent.Value == null || agent.remainingDistance < agent.radius + agent.stoppingDistance)
                                {
                                    avoidance.IsAvoiding.Value = false;
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(viewComponent.Disposer);

                        // Still avoiding after a certain time means we are stuck in a deadlock.
                        // Take a rest.
                        Observable.Timer(TimeSpan.FromSeconds(avoidance.AvoidingTimeLimit))
                            .TakeWhile(_ => avoidance.IsAvoiding.Value)
                            .Subscribe(_ =>
                            {
                                // The timer fires once, and TakeWhile drops it if avoidance has
                                // already ended. Setting the flag false and then true on the next
                                // frame gets past DistinctUntilChanged both times: the false
                                // branch first heads back to the target, then the true branch
                                // picks new sides from the current position.
                                avoidance.IsAvoiding.Value = false;

                                // Restart avoidance on the next frame
                                Observable.NextFrame().Subscribe(__ =>
                                {
                                    avoidance.IsAvoiding.Value = true;
                                })
                                .AddTo(Disposer)
                                .AddTo(viewComponent.Disposer);
                            })
                            .AddTo(Disposer)
                            .AddTo(viewComponent.Disposer);
                    }
                    else
                    {
                        // Leaving avoidance sends the agent back to the target, or holds it in
                        // place when there is no target.
                        if (walker.Target.Value != null)
                        {
                            agent.SetDestination(walker.Target.Value.position);
                        }
                        else
                        {
                            agent.SetDestination(agent.transform.position);
                        }
                    }
                })
                .AddTo(Disposer)
                .AddTo(viewComponent.Disposer);

            avoidance.IsStopping
                .DistinctUntilChanged()
                .Where(_ => agent.isActiveAndEnabled)
                .Subscribe(b =>
                {
                    agent.isStopped = b;

                    // A timer starts on every change but acts only if stopping still holds after
                    // StoppingTimeLimit seconds; the stop then becomes a sidestep.
                    Observable.Timer(TimeSpan.FromSeconds(avoidance.StoppingTimeLimit))
                        .TakeWhile(_ => avoidance.IsStopping.Value)
                        .Subscribe(_ =>
                        {
                            avoidance.IsStopping.Value = false;
                            avoidance.IsAvoiding.Value = true;
                        })
                        .AddTo(Disposer)
                        .AddTo(viewComponent.Disposer);
                })
                .AddTo(Disposer)
                .AddTo(viewComponent.Disposer);
        })
        .AddTo(Disposer);
    }
}
