/*
 * Moves entities along waypoint paths with DOTween and plays each waypoint's animation sequences.
 * Assigning the walker's Path value starts a linear path tween whose duration comes from
 * MovementSpeed. Each waypoint reached builds and plays that waypoint's sequences, every frame
 * turns the walker toward the next waypoint, and completion releases the path once any waypoint
 * sequence has finished. Every tween is tracked in Sequences so that disabling the system can kill
 * them all.
 */
using UnityEngine;
using AlphaECS.Unity;
using AlphaECS;
using DG.Tweening;
using System.Linq;
using System.Collections.Generic;
using System;
using UniRx;

public class WalkingSystem : SystemBehaviour
{
    private IGroup Walkers;

    /// <summary>
    /// Holds the path and waypoint sequences created here so OnDisable can kill them; an entry is
    /// removed when its sequence is replaced.
    /// </summary>
    private List<Sequence> Sequences = new List<Sequence>();

    /// <summary>
    /// Slerp factor per second used when turning toward the next waypoint.
    /// </summary>
    public float lookAtSpeed = 2f;

    public WalkingSystem()
    {
    }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        Walkers = CreateGroup(typeof(ViewComponent), typeof(WalkerComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Walkers.OnAdd().Subscribe((walkerEntity) =>
        {
            var walkerView = walkerEntity.GetComponent<ViewComponent>().Transforms[0];
            var walker = walkerEntity.GetComponent<WalkerComponent>();
            var animator = walkerEntity.GetComponent<Animator>();
            var viewComponent = walkerEntity.GetComponent<ViewComponent>();

            walker.Path.DistinctUntilChanged().Subscribe(pathComponent =>
            {
                // A new or cleared path first kills the running path tween. Kill(false) does not
                // jump to the end, so the replaced tween's OnComplete and ClearPaths never run.
                if (walker.PathSequence != null)
                {
                    walker.PathSequence.Kill(false);
                    Sequences.Remove(walker.PathSequence);
                    walker.PathSequence = null;

                    // Turn off walking animation.
                    if (animator.HasParameter(AnimatorParameters.Walking))
                    {
                        animator.SetBool(AnimatorParameters.Walking, false);
                    }
                }

                if (pathComponent == null)
                {
                    return;
                }

                // Waypoints must not be empty, because the distance is measured from wps[0].
                var wps = pathComponent.Waypoints.Select(wc => wc.transform.position).ToArray();

                // Duration is total length over speed. For example, a walker 2 units from the
                // first waypoint, with two more segments of 3 units and MovementSpeed 2, gets
                // (2+3+3)/2 = 4 seconds; the linear ease keeps the speed even.
                var distance = Vector3.Distance(walkerView.position, wps[0]);
                for (var i = 0; i < wps.Length - 1; i++)
                {
                    distance += Vector3.Distance(wps[i], wps[i + 1]);
                }

                var length = distance / walker.MovementSpeed;

                var tween = walkerView.DOPath(wps, length)
                    .SetEase(Ease.Linear);
                    
                // Shared by the waypoint and update callbacks; at 0 the walker faces Waypoints[0].
                var waypointIndex = 0;

                // Turn on walking animation.
                if (animator.HasParameter(AnimatorParameters.Walking))
                {
                    animator.SetBool(AnimatorParameters.Walking, true);
                }
                
                // Set movement direction zero at beginning.
                if (animator.HasParameter(AnimatorParameters.MovementDirection))
                {
                    animator.SetFloat(AnimatorParameters.MovementDirection, 0);
                }

                walker.PathSequence = DOTween.Sequence();
                walker.PathSequence.Append(tween);
                Sequences.Add(walker.PathSequence);

                // THIS will run when the walker hits the next waypoint.
                tween.OnWaypointChange(index =>
                {
                    // Kill any pre-existing sequences on our path sequence.
                    if (walker.CurrentWaypointSequence != null)
                    {
                        // Killing the previous waypoint's sequence keeps two waypoint animations
                        // from overlapping.
                        walker.CurrentWaypointSequence.Kill(false);
                        Sequences.Remove(walker.CurrentWaypointSequence);
                        walker.CurrentWaypointSequence = null;
                    }

                     // If we are at the first waypoint, no need to do anything.
                    if (index == 0) 
                    {
                        return;
                    }

                    waypointIndex = index;
                    // Change index n maps to Waypoints[n - 1], and after this the update callback
                    // faces Waypoints[n].
                    var currWaypointComponent = pathComponent.Waypoints[waypointIndex - 1];

                    var sequences = currWaypointComponent.Sequences;

                    if (sequences.Count == 0)
                    {
                        return;
                    }

                    // With autoplay off, neither the sequence nor any tween made while GetSequence
                    // runs starts by itself. The finished sequence is played explicitly, and the
                    // global default is then restored.
                    var originalDefaultAutoPlay = DOTween.defaultAutoPlay;
                    DOTween.defaultAutoPlay = AutoPlay.None;

                    // Build a new sequence of animations to perform.
                    walker.CurrentWaypointSequence = DOTween.Sequence();
                    for (var i = 0; i < sequences.Count; i++)
                    {
                        walker.CurrentWaypointSequence.Append(sequences[i].GetSequence(this, walkerEntity, currWaypointComponent));
                    }

                    Sequences.Add(walker.CurrentWaypointSequence);

                    // Make sure to play the sequence immediately.
                    walker.CurrentWaypointSequence.Play();

                    DOTween.defaultAutoPlay = originalDefaultAutoPlay;
                });
                // THIS will run on EVERY UPDATE while walking
                tween.OnUpdate(() =>
                {
                    if (pathComponent == null || walker == null || walkerView == null) 
                    {
                        return;
                    }

                    // After the last waypoint's change the index is past the end of the list, so
                    // turning stops.
                    if (waypointIndex >= pathComponent.Waypoints.Count) 
                    {
                        return;
                    }

                    // Rotate the walker towards the next waypoint.
                    var diff = pathComponent.Waypoints[waypointIndex].transform.position - walker.transform.position;

                    if (diff != Vector3.zero)
                    {
                        var targetRot = Quaternion.LookRotation(diff);

                        // Slerp by deltaTime times lookAtSpeed eases the turn: at 60 frames per
                        // second and a speed of 2, each frame covers about 3.3 percent of the
                        // remaining angle.
                        walker.transform.rotation = Quaternion.Slerp(
                            walker.transform.rotation, 
                            targetRot, 
                            Time.deltaTime * this.lookAtSpeed);
                    }
                });
                // THIS will run once the walker completes the path
                tween.OnComplete(() =>
                {
                    // Turn off walking animation.
                    if (animator.HasParameter(AnimatorParameters.Walking))
                    {
                        animator.SetBool(AnimatorParameters.Walking, false);
                    }

                    // Sometimes, the tween gets cut short due to an animation finishing later, leaving the walker in limbo and holding onto the waypoint in question.
                    // Detect this and let those animations catch up.
                    if (walker.CurrentWaypointSequence != null && !walker.CurrentWaypointSequence.IsComplete())
                    {
                        // Defers releasing the path until the waypoint sequence that is still
                        // running finishes.
                        walker.CurrentWaypointSequence.OnComplete(() => 
                        {
                            ClearPaths(walker, pathComponent);
                        });
                    }
                    else 
                    {
                        ClearPaths(walker, pathComponent);
                    }
                });
            }).AddTo(Disposer)
            .AddTo(viewComponent.Disposer);
        })
        .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Killing without completing skips every OnComplete, so disabling the system clears no
        // path and releases no occupant.
        foreach (var sequence in Sequences)
        {
            sequence.Kill(false);
        }

        Sequences.Clear();

        Walkers.Entities
            .Select(e => e.GetComponent<Animator>())
            .ForEachRun(animator =>
            {
                // Killed tweens never reach their own reset, so the Walking flag is reset directly
                // on each animator.
                animator.SetBool(AnimatorParameters.Walking, false);
            });
    }

    private void ClearPaths(WalkerComponent walker, PathComponent pathComponent)
    {
        // The path is cleared only if it is still current, so a newer path assigned in the
        // meantime survives; clearing it fires the Path subscription above. The occupant is
        // released in either case.
        if (walker.Path.Value == pathComponent)
        {
            walker.Path.Value = null;
        }
        
        pathComponent.CurrentOccupant.Value = null;
    }
}
