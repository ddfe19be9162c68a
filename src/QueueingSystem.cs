/*
 * Brings groups of patrolling customers in through entry paths and sends them out through the exit
 * paths with the same index. Occupant changes on every entry and exit path, together with cleaning
 * events, are throttled, so a batch is only considered after one quiet second. A batch starts only
 * when every path is empty, every customer is patrolling and cleaning has finished. TryGetCustomer
 * then fills entry paths in order with the nearest unserved customers. ServedCustomers tracks who
 * has had a turn until everyone has. When an entry path is vacated, its last occupant is moved
 * onto the matching exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class QueueingSystem : SystemBehaviour
{
    /// <summary>
    /// ExitPaths is indexed by entry-path index, so it needs at least as many entries as
    /// EntryPaths.
    /// </summary>
    public List<PathComponent> EntryPaths;
    public List<PathComponent> ExitPaths;

    [Inject]
    private StreamSystem StreamSystem;

    private IGroup Customers;
    /// <summary>
    /// Customers still eligible in the current round; rebuilt for each batch and drained by
    /// TryGetCustomer.
    /// </summary>
    private List<IEntity> TargetCustomers = new List<IEntity>();
    /// <summary>
    /// Customers sent in since the last reset; cleared once every customer has been served.
    /// </summary>
    private List<IEntity> ServedCustomers = new List<IEntity>();
    private List<IEntity> PreviousCustomers = new List<IEntity>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Customers = CreateGroup(typeof(ViewComponent), typeof(WalkerComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        var paths = new List<PathComponent>();

        paths.AddRange(EntryPaths);
        paths.AddRange(ExitPaths);

        var entryPaths = EntryPaths
            .Select(p => p.CurrentOccupant.DistinctUntilChanged());

        var exitPaths = ExitPaths
            .Select(p => p.CurrentOccupant.DistinctUntilChanged());

        var pathCurrentOccupants = paths
            .Select(p => p.CurrentOccupant.DistinctUntilChanged())
            .Merge();

        // Starts true so a batch can run before any cleaning event arrives.
        var isClean = true;

        StreamSystem.CleaningStream
            .Subscribe(evt =>
            {
                isClean = evt.IsFinished;
            })
            .AddTo(Disposer);

        var throttleTime = TimeSpan.FromSeconds(1);

        pathCurrentOccupants
            .Select(_ => true)
            .Merge(StreamSystem.CleaningStream.Select(_ => true))
            .Throttle(throttleTime)
            .Subscribe(_ =>
            {
                if (paths.Any(p => p.CurrentOccupant.Value != null))
                {
                    return;
                }

                // A customer in any other state, such as one still entering, blocks a new batch.
                if (Customers.Entities.Select(e => e.GetComponent<CharacterComponent>()).Any(cc => cc.State.Value != CharacterState.Patrolling))
                {
                    return;
                }

                if (!isClean)
                {
                    return;
                }

                TargetCustomers = Customers.Entities.Where(e => !ServedCustomers.Contains(e)).ToList();

                // When everyone has been served, a new round begins: orders and payment flags are
                // reset and all customers become targets again.
                if (TargetCustomers.Count() == 0)
                {
                    ServedCustomers.Clear();

                    Customers.Entities.Select(e => e.GetComponent<CustomerComponent>()).ForEachRun(c =>
                    {
                        c.OrderedRecipe = RecipeType.None;
                        c.HasPaid = false;
                    });

                    TargetCustomers = Customers.Entities.ToList();
                }

                // The int Range excludes its maximum: with 3 entry paths the batch size is 1, 2 or
                // 3. It is then clamped to the number of available targets, so with no customers
                // it becomes 0 and nobody is fetched.
                var count = UnityEngine.Random.Range(1, EntryPaths.Count + 1);

                if (count > TargetCustomers.Count())
                {
                    count = TargetCustomers.Count();
                }

                // i is 1-based; TryGetCustomer maps it to EntryPaths[i - 1].
                for (var i = 1; i <= count; ++i)
                {
                    TryGetCustomer(i);
                }
            })
            .AddTo(Disposer);

        for (var i = 0; i < EntryPaths.Count; ++i)
        {
            var index = i;
            // Kept per entry path so the handler knows who left when the occupant turns null.
            Transform previousOccupant = null;

            EntryPaths[index].CurrentOccupant
                .DistinctUntilChanged()
                .Subscribe(currentOccupant =>
                {
                    // Only a change from a customer to null moves that customer onto the exit path
                    // with the same index.
                    if (currentOccupant == null && previousOccupant != null)
                    {
                        previousOccupant.GetComponent<WalkerComponent>().Path.Value = ExitPaths[index];
                        ExitPaths[index].CurrentOccupant.Value = previousOccupant;
                    }

                    previousOccupant = currentOccupant;
                })
                .AddTo(Disposer);
        }
    }

    /// <summary>
    /// Picks the target closest by squared distance to entry path i - 1 and releases any path it
    /// held. It then assigns the entry path, sets the customer to Entering, and moves it from
    /// TargetCustomers to ServedCustomers. The caller's clamp keeps TargetCustomers non-empty for
    /// every call.
    /// </summary>
    private IEntity TryGetCustomer(int i)
    {
        var nearestEntity = TargetCustomers
            .OrderBy(e => (e.GetComponent<ViewComponent>().Transforms[0].position - EntryPaths[i - 1].transform.position).sqrMagnitude)
            .FirstOrDefault();

        var walker = nearestEntity.GetComponent<WalkerComponent>();

        if (walker.Path.Value != null)
        {
            // Frees the path the customer was walking so it reads as unoccupied.
            walker.Path.Value.CurrentOccupant.Value = null;
        }

        walker.Path.Value = EntryPaths[i - 1];

        nearestEntity.GetComponent<CharacterComponent>().State.Value = CharacterState.Entering;

        // This fires the throttled stream again, but the all-paths-empty check then stops a second
        // batch.
        EntryPaths[i - 1].CurrentOccupant.Value = nearestEntity.GetComponent<ViewComponent>().Transforms[0];

        ServedCustomers.Add(nearestEntity);
        TargetCustomers.Remove(nearestEntity);

        return nearestEntity;
    }
}
