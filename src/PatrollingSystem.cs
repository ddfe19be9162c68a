/*
 * Sends idle walkers onto free paths at random moments. Each walker that joins the group gets a
 * watch on its Path. When it joins, and each time its path turns null, a timer waits 1 to 7 s and
 * then polls every 1 to 3 s for an entry of Paths that has no occupant. Once one exists while no
 * recipe is being prepared, a free path is picked at random. The walker is placed at that path's
 * first waypoint, and the path is marked as occupied by the walker's view transform. The recipe
 * streams set the shared isPreparingRecipe flag, which pauses these assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class PatrollingSystem : SystemBehaviour
{
    [Inject]
    public StreamSystem StreamSystem { get; set; }


    /// <summary>
    /// Holds the subscriptions made by TryPatrol so they can be cleared before it subscribes again.
    /// </summary>
    private CompositeDisposable Patrols = new CompositeDisposable();

    /// <summary>
    /// Candidate paths; a path counts as free when its CurrentOccupant value is null.
    /// </summary>
    public List<PathComponent> Paths = new List<PathComponent>();

    private IGroup Patrollers;
    private bool isPreparingRecipe;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Entities need a view, a walker and an Animator to be given patrols.
        Patrollers = CreateGroup(typeof(ViewComponent), typeof(WalkerComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StreamSystem.RecipeStartedAndFaded
            .Where(e => e != null)
            .Subscribe(_ =>
            {
                isPreparingRecipe = true;
            })
            .AddTo(Disposer);

        StreamSystem.RecipeCompletedAndFaded
            .Merge(StreamSystem.RecipeRestartedAndFaded)
            .Where(e => e != null)
            .Subscribe(_ =>
            {
                isPreparingRecipe = false;
            })
            .AddTo(Disposer);

        TryPatrol();
    }

    private void TryPatrol()
    {
        if (Patrols != null)
        {
            Patrols.Clear();
        }

        Patrollers
            .OnAdd()
            .Subscribe((entity) =>
            {
                var view = entity.GetComponent<ViewComponent>();
                var walker = entity.GetComponent<WalkerComponent>();
                var animator = entity.GetComponent<Animator>();

                walker.Path
                    .DistinctUntilChanged()
                    .Where(path =>
                    {
                        return path == null;
                    })
                    .StartWith(walker.Path.Value)
                    .Subscribe((_) =>
                    {
                        var delay = TimeSpan.FromSeconds(UnityEngine.Random.Range(1f, 7f));
                        var frequency = TimeSpan.FromSeconds(UnityEngine.Random.Range(1f, 3f));

                        Observable.Timer(delay, frequency)
                            .Select(_1 =>
                            {
                                return Paths.Where(p => p.CurrentOccupant.Value == null);
                            })
                            .Where(paths =>
                            {
                                return paths.Count() > 0 && !isPreparingRecipe;
                            })
                            .First()
                            .Select(paths =>
                            {
                                // The int overload excludes its upper bound: with 3 free paths the
                                // index is 0, 1 or 2.
                                var index = UnityEngine.Random.Range(0, paths.Count());

                                return paths.ElementAt(index);
                            })
                            .Subscribe(path =>
                            {
                                // The walker may have been given a path during the random wait,
                                // and it is then left where it is.
                                if (walker.Path.Value != null)
                                {
                                    return;
                                }

                                walker.transform.position = new Vector3(path.Waypoints[0].transform.position.x + 0.1f,
                                    path.Waypoints[0].transform.position.y, path.Waypoints[0].transform.position.z);

                                walker.Path.Value = path;
                                path.CurrentOccupant.Value = view.Transforms[0];
                            })
                            .AddTo(Disposer)
                            .AddTo(walker.Disposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(Patrols);
            })
            .AddTo(Disposer)
            .AddTo(Patrols);
    }
}
