/*
 * Keeps a pool of inactive condiment instances for each prefab and hands one out when the player
 * starts dragging a shelf condiment. Setup waits for an entity whose view has a first transform,
 * which is kept in SauceSimulationSpace. It then wires three flows: clearing the pool on a
 * cleaning camera or a recipe restart, filling it as recipe condiment entities are added, and the
 * drag cycle itself. A drag takes an instance out of Pool and makes it the drag target, then
 * returns it on release or timeout, and a destroyed instance is replaced. CondimentDisposer holds
 * the subscriptions that must end when the pool is cleared or a new recipe starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Zenject;
using UnityEngine.EventSystems;
using DG.Tweening;

public class DragCondimentSystem : SystemBehaviour
{
    private IGroup SauceSimulationSpaceEntities;
    private IGroup DragCondimentEntities;
    private Transform SauceSimulationSpace;

    /// <summary>
    /// Number of instances created on each add while the pool is short. With 1, the pool grows by
    /// one per added condiment entity until it reaches the count of matching entities.
    /// </summary>
    private const int WarmUpCount = 1;
    [Inject] private StreamSystem StreamSystem { get; set; }
    [Inject] public StageNavigationEntities StageNavigationEntities { get; set; }

    /// <summary>
    /// Seconds that the pour particles stay targeted at a released condiment before the target is
    /// cleared. The timer starts when the particle system first appears.
    /// </summary>
    [Range (0, 3)] public float MaxLifeTime = 1f;

    /// <summary>
    /// Keyed by condiment prefab, and each list holds instances parented to this system's
    /// transform. An instance in use is taken out of its list and added back on return. Lists may
    /// hold destroyed objects, which the drag start skips.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>> ();
    /// <summary>
    /// Cleared, which disposes its contents, on every pool clear and every recipe start, so
    /// anything added here lives only for the current recipe and pool.
    /// </summary>
    private CompositeDisposable CondimentDisposer = new CompositeDisposable ();
    /// <summary>
    /// Scratch lists reused by every drag start. SelectedCondiments is overwritten by TryGetValue
    /// each time, so it keeps no state between drags.
    /// </summary>
    private List<GameObject> SelectedCondiments = new List<GameObject> ();
    private List<GameObject> RemoveCondiments = new List<GameObject> ();

    public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize (eventSystem, poolManager, groupFactory);

        SauceSimulationSpaceEntities = CreateGroup (typeof (SauceSimulationSpace), typeof (ViewComponent));
        DragCondimentEntities = CreateGroup (typeof (DragCondimentComponent), typeof (DragComponent));
    }

    public override void OnEnable ()
    {
        base.OnEnable ();

        // Setup runs from here for each added entity whose view has a first transform.
        SauceSimulationSpaceEntities.OnAdd ().Subscribe (entity => {
            var viewComponent = entity.GetComponent<ViewComponent> ();
            SauceSimulationSpace = viewComponent.Transforms.FirstOrDefault ();

            if (SauceSimulationSpace != null) {
                OnDependenciesLoaded ();
            }
        }).AddTo (Disposer);

    }

    private void OnDependenciesLoaded ()
    {
        // The false value comes from the camera reaching idle on the cleaning target, the true
        // value from a recipe restart. The flag chooses deferred or immediate destruction of the
        // pooled instances.
        Observable.Merge (
            StreamSystem.CameraStream.Where (cc => cc.CameraTarget.Value.Type == CameraTargetTag.Cleaning && cc.State.Value == CameraState.Idle).Select (_ => false),
            StreamSystem.RecipeRestartedAndFaded.Where (e => e != null).Select (_ => true))
            .Subscribe (immediately => {
                // Per-recipe subscriptions, including the on-destroy refill further down, are
                // disposed before the instances are destroyed. Without this, destroying the pool
                // would spawn replacements into it.
                CondimentDisposer.Clear ();
                if (!immediately) {
                    // The lists are copied with ToList before Pool is cleared below, and the copy
                    // is handed to DestroyUtilities.Destroy as a coroutine.
                    StartCoroutine (DestroyUtilities.Destroy (Pool.Values.ToList (), 0));
                } else {
                    // On the restart path, every pooled instance is destroyed within this same
                    // call.
                    foreach (var pa in Pool.Values.ToList ()) {
                        foreach (var p in pa) {
                            Destroy (p);
                        }
                    }
                }
                // After this, a drag start finds no entry for its prefab and takes nothing until
                // matching condiment entities are added after a recipe start.
                Pool.Clear ();
            })
            .AddTo (Disposer);

        // The event entity's RecipeTagComponent chooses which condiment entities this recipe warms
        // up: those tagged with the same RecipeName, plus all untagged ones.
        StreamSystem.RecipeStartedAndFaded.Where (e => e != null).Subscribe (e => {
            var recipeTag = e.GetComponent<RecipeTagComponent> ();

            // Disposes the previous recipe's add subscription and any pending drag handlers before
            // the new subscription is made.
            CondimentDisposer.Clear ();
            DragCondimentEntities.OnAdd ()
                .Where (entity =>
                    !entity.HasComponent<RecipeTagComponent> ()
                    || (entity.HasComponent<RecipeTagComponent> () && entity.GetComponent<RecipeTagComponent> ().RecipeName == recipeTag.RecipeName))
                .Select (entity => entity.GetComponent<DragCondimentComponent> ())
                .Where (dc => dc.Condiment != null)
                .Subscribe (dc => {
                    // Shows the shelf item again, undoing a hide left over from an earlier
                    // release.
                    dc.gameObject.SetActive (true);
                    // The pool grows while its size for this prefab is below the count of all
                    // matching entities in the group, whatever their prefab. Example: two tagged
                    // entities share one prefab and are added in turn. The first add finds no
                    // entry and creates one instance; the second finds 1 < 2 and creates another.
                    if (!Pool.ContainsKey (dc.Condiment) || Pool[dc.Condiment].Count < DragCondimentEntities.Entities
                        .Where (entity =>
                            !entity.HasComponent<RecipeTagComponent> ()
                            || (entity.HasComponent<RecipeTagComponent> () && entity.GetComponent<RecipeTagComponent> ().RecipeName == recipeTag.RecipeName))
                        .Count ()) {
                        var list = !Pool.ContainsKey (dc.Condiment) ? new List<GameObject> () : Pool[dc.Condiment];
                        for (var i = 0; i < WarmUpCount; i++) {
                            // Each warm-up instance is parented to this system and made inactive
                            // at once, so it stays hidden until a drag takes it.
                            var instance = PrefabFactory.Instantiate (dc.Condiment, transform, true);
                            instance.SetActive (false);
                            list.Add (instance);
                        }

                        if (!Pool.ContainsKey (dc.Condiment)) {
                            Pool.Add (dc.Condiment, list);
                        } else {
                            Pool[dc.Condiment] = list;
                        }
                    } else {
                        // When the pool is already large enough, nothing is created and the
                        // existing instances are only hidden. Destroyed instances compare equal to
                        // null and are skipped.
                        foreach (var instance in Pool[dc.Condiment]) {
                            if (instance != null) {
                                instance.SetActive (false);
                            }
                        }
                    }
                })
                .AddTo (Disposer)
                .AddTo (CondimentDisposer);
        })
        .AddTo (Disposer);

        // Drag wiring applies to every drag condiment entity, with no recipe filter, and starts
        // two frames after the entity is added.
        DragCondimentEntities.OnAdd ()
            .DelayFrame (2)
            .Subscribe (entity => {
                var dragCondimentComponent = entity.GetComponent<DragCondimentComponent> ();
                var dragComponent = entity.GetComponent<DragComponent> ();

                // A stage navigation event that arrives with the camera idle while something is
                // being dragged switches dragging off.
                EventSystem.OnEvent<StageNavigationEvent> ()
                    .Where (e => e.CameraState == CameraState.Idle && dragComponent.Target.Value != null)
                    .Subscribe (_ => {
                        dragComponent.Dragging.Value = false;
                    }).AddTo (Disposer).AddTo (dragComponent.Disposer);

                // A pickup starts only when the entity has a prefab and no current target, so a
                // second begin-drag during a drag is ignored. If the prefab has no pool entry,
                // nothing is taken.
                dragComponent.OnBeginDrag
                    .Where (_ => dragCondimentComponent.Condiment != null && dragComponent.Target.Value == null)
                    .Subscribe (_ => {
                        GameObject condiment = null;
                        // TryGetValue writes the pool's own list into SelectedCondiments, so the
                        // removals below change the pool itself. Once an instance is taken, the
                        // pool entry is set back to that same list.
                        if (Pool.TryGetValue (dragCondimentComponent.Condiment, out SelectedCondiments)) {
                            // Takes the first live instance and collects any dead entries met
                            // before it. Example: [dead, dead, A, dead] yields A, and the two
                            // leading dead entries are removed, leaving [A, dead].
                            foreach (var sc in SelectedCondiments) {
                                if (sc != null) {
                                    condiment = sc;
                                    break;
                                } else {
                                    RemoveCondiments.Add (sc);
                                }
                            }

                            foreach (var rv in RemoveCondiments) {
                                SelectedCondiments.Remove (rv);
                            }
                            RemoveCondiments.Clear ();

                            // With no live instance, the drag goes on with no target and nothing
                            // is taken.
                            if (condiment != null) {
                                condiment.transform.position = dragCondimentComponent.transform.position;
                                condiment.transform.rotation = dragCondimentComponent.transform.rotation;
                                // Target is set before the subscription below, so the current
                                // non-null value that the ReactiveProperty replays on subscribe is
                                // filtered out. Only a later clear to null runs the handler.
                                dragComponent.Target.Value = condiment;

                                // TakeWhile tests the captured local condiment, which each return
                                // or publish path sets to null. This ends the subscription at the
                                // next change of Target.
                                dragComponent.Target
                                    .DistinctUntilChanged ()
                                    .TakeWhile (_ => condiment != null)
                                    .Where (target => target == null)
                                    .Subscribe (useless => {
                                        if (dragComponent.Release) {
                                            // The shelf item is hidden after a release. It is
                                            // shown again only from the on-destroy handler below.
                                            dragCondimentComponent.gameObject.SetActive (false);

                                            // Only entities with both particle components get the
                                            // pour effect and have the instance hidden and put
                                            // back into the pool. Otherwise the released instance
                                            // stays active and out of the pool, and the on-destroy
                                            // handler is the path that adds a replacement.
                                            if (entity.HasComponent<SauceParticleComponent> () && entity.HasComponent<PourableParticlesComponent> ()) {
                                                var sauceParticleComponent = entity.GetComponent<SauceParticleComponent> ();
                                                var pourableParticlesComponent = entity.GetComponent<PourableParticlesComponent> ();
                                                if (pourableParticlesComponent.DripdownParticle != null && sauceParticleComponent.Prefab != null) {
                                                // The transform is kept in a local because condiment
                                                // is set to null right after the publish below,
                                                // before this particle callback can run.
                                                pourableParticlesComponent.Target.Value = condiment.transform;
                                                var releasedTransform = condiment.transform;
                                                    pourableParticlesComponent.Particle
                                                    .DistinctUntilChanged ()
                                                    .Where (ps => ps != null)
                                                    .FirstOrDefault ()
                                                    .Subscribe (ps => {
                                                        var t = releasedTransform;
                                                        ps.transform.position = releasedTransform.position;
                                                        // Clears the particle target MaxLifeTime seconds
                                                        // after the particle appears, but only if it still
                                                        // points at this instance, so a newer release that
                                                        // retargeted it is left alone. With MaxLifeTime 1,
                                                        // the target is cleared one second after the
                                                        // particle is first seen.
                                                        Observable.Timer (TimeSpan.FromSeconds (MaxLifeTime))
                                                            .TakeWhile (_ => pourableParticlesComponent.Target.Value == t)
                                                            .Subscribe (__ => {
                                                                pourableParticlesComponent.Target.Value = null;
                                                            })
                                                            .AddTo (Disposer)
                                                            .AddTo (pourableParticlesComponent.Disposer);

                                                    })
                                                    .AddTo (Disposer)
                                                    .AddTo (pourableParticlesComponent.Disposer);
                                                }
                                                condiment.SetActive (false);
                                                Pool[dragCondimentComponent.Condiment].Add (condiment);
                                            }

                                            // Published for every release, with or without
                                            // particles. Setting condiment to null afterwards ends
                                            // the target subscription above.
                                            EventSystem.Publish (new CondimentAddedRecord (condiment));
                                            condiment = null;
                                        } else {
                                            // When not released, the instance stays visible for
                                            // dragComponent.Duration seconds and is then hidden
                                            // and returned. TakeWhile skips the return if
                                            // condiment was already set to null.
                                            Observable.Timer (TimeSpan.FromSeconds (dragComponent.Duration))
                                                .TakeWhile (_ => condiment != null)
                                                .Subscribe (__ => {
                                                    condiment.SetActive (false);
                                                    Pool[dragCondimentComponent.Condiment].Add (condiment);
                                                    condiment = null;
                                                }).AddTo (Disposer).AddTo (dragCondimentComponent.Disposer).AddTo (CondimentDisposer);
                                        }
                                    })
                                    .AddTo (Disposer)
                                    .AddTo (dragCondimentComponent.Disposer)
                                    .AddTo (CondimentDisposer);

                                // The instance is activated only after its release handler is
                                // wired, and is then taken out of the pool list.
                                condiment.SetActive (true);
                                SelectedCondiments.Remove (condiment);
                                Pool[dragCondimentComponent.Condiment] = SelectedCondiments;

                                // A destroyed instance is replaced by a new inactive one in the
                                // pool, and the shelf item is shown again, so the pool size stays
                                // steady across destruction.
                                condiment.OnDestroyAsObservable ()
                                    .Subscribe (_ => {
                                        if (EcsApplication.IsQuitting) {
                                            return;
                                        }

                                        var instance = PrefabFactory.Instantiate (dragCondimentComponent.Condiment, transform, true);
                                        instance.SetActive (false);
                                        Pool[dragCondimentComponent.Condiment].Add (instance);
                                        dragCondimentComponent.gameObject.SetActive (true);

                                    })
                                    .AddTo (Disposer)
                                    .AddTo (dragCondimentComponent.Disposer)
                                    .AddTo (CondimentDisposer);
                            }
                        }
                    })
                    .AddTo (Disposer)
                    .AddTo (dragCondimentComponent.Disposer);
            })
            .AddTo (Disposer);
    }
}
