/*
 * Spawns pooled pasta pieces from opened packages when the player shakes them, and decides when
 * pouring for a recipe is finished. A recipe start resets Count and rebuilds the pools lazily as
 * package selectors are added, while a camera move to the idle cleaning stage throws all pools
 * away. Each opened package watches its own motion for sharp slowdowns, and enough of them within
 * a short window start a burst that takes pieces from the pool and drops them from the package.
 * Pieces that land in water lower Count, and once Count is used up and nothing is being dragged, a
 * finish event fires and the selection board is sent back. Per-recipe subscriptions sit in
 * PastaDisposer so resets can cancel them without touching the system-wide Disposer.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

/// <summary>
/// Initialize creates the package group, and OnEnable reads it, so Initialize must run first; every
/// subscription made in OnEnable is tied to Disposer.
/// </summary>
public class SpawnPastaSystem : SystemBehaviour
{
    /// <summary>
    /// Pieces still needed before pouring counts as finished: set to MaxCount at recipe start,
    /// lowered for each spawned buoyant piece found in water, and set back to MaxCount whenever a
    /// spawned piece is destroyed.
    /// </summary>
    public IntReactiveProperty Count;

    /// <summary>
    /// Selector entities whose additions build pools, configure dragging and feed the finish check.
    /// </summary>
    [Inject]
    private PastaPackageSelectors PackageSelectors;
    private IGroup Packages;
    /// <summary>
    /// Looked up by name each time pouring finishes and may be null, which only logs a warning.
    /// </summary>
    private StageToggle MoveToOriginToggle;
    /// <summary>
    /// Pool size and starting Count per performance tier; a tier absent here would make the
    /// performance subscription throw.
    /// </summary>
    private static Dictionary<DevicePerformance, int> MaxCounts = new Dictionary<DevicePerformance, int>() {
        { DevicePerformance.VeryLow, 16 },
        { DevicePerformance.Low, 16 },
        { DevicePerformance.Medium, 24 },
        { DevicePerformance.High, 48 },
        { DevicePerformance.VeryHigh, 48 },
    };
    /// <summary>
    /// Lower tiers get fewer but larger pieces, e.g. Low spawns at most 16 pieces at 1.35 times the
    /// prefab scale.
    /// </summary>
    private static Dictionary<DevicePerformance, float> Scales = new Dictionary<DevicePerformance, float>() {
        { DevicePerformance.VeryLow, 1.35f },
        { DevicePerformance.Low, 1.35f },
        { DevicePerformance.Medium, 1.25f },
        { DevicePerformance.High, 1f },
        { DevicePerformance.VeryHigh, 1f },
    };
    /// <summary>
    /// Both defaults are overwritten as soon as OnEnable runs, because the performance stream
    /// starts with the current tier.
    /// </summary>
    public int MaxCount = 48;
    public float ScaleFactor = 1f;
    /// <summary>
    /// Number of detected slowdowns that must fall inside one shakeTime window to count as a shake.
    /// </summary>
    [SerializeField] private int shakeJudge = 3;
    /// <summary>
    /// Window in seconds; once it passes, the slowdown count starts again.
    /// </summary>
    [SerializeField] private float shakeTime = 0.8f;

    [Inject] private StreamSystem StreamSystem { get; set; }
    [Inject] public QualitySettingsSystem QualitySettingsSystem { get; set; }
    [Inject] public StageToggleEntities StageToggleEntities { get; set; }
    [Inject] private StageNavigationEntities StageNavigationEntities { get; set; }

    /// <summary>
    /// Keyed by both pasta prefab and package object, with both keys pointing at the same list
    /// instance, so code that destroys pools must skip lists it has already handled; lists may hold
    /// destroyed objects.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    private CompositeDisposable PastaDisposer = new CompositeDisposable();
    /// <summary>
    /// Scratch reference that TryGetValue overwrites with the pool list itself, so removing from it
    /// changes the pool directly.
    /// </summary>
    private List<GameObject> SelectedPastas = new List<GameObject>();
    /// <summary>
    /// Destroyed entries found while scanning are gathered here and removed afterwards, because
    /// removing during the foreach would throw.
    /// </summary>
    private List<GameObject> RemovePastas = new List<GameObject>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Packages = CreateGroup(typeof(PastaPackageComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Tier changes only affect pools created afterwards; existing pools keep their size and
        // scale.
        QualitySettingsSystem.Performance.DistinctUntilChanged().StartWith(QualitySettingsSystem.Performance.Value).Subscribe(performance =>
        {
            MaxCount = MaxCounts[performance];
            ScaleFactor = Scales[performance];
        }).AddTo(Disposer);

        // Resets the system when the camera enters the cleaning stage.
        StreamSystem.CameraStream.Subscribe(cc =>
        {
            // Any other target, or the cleaning target while still moving, leaves the pools alone.
            if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle)
            {
                return;
            }
            PastaDisposer.Clear();
            // The values are copied into a list before Clear so the coroutine still gets every
            // pool.
            StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0f));
            Pool.Clear();
        }).AddTo(Disposer);

        // Flattens every selector's drag-target stream into one, used only to re-run the finish
        // check.
        var packageTargets = PackageSelectors.OnAdd().SelectMany(entity => entity.GetComponent<DragComponent>().Target);

        StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e =>
        {
            var recipeTag = e.GetComponent<RecipeTagComponent>();

            Count.Value = MaxCount;

            // Drops the previous recipe's pool subscription, pending board timers and replacement
            // handlers before new ones are added.
            PastaDisposer.Clear();

            // Accepts selectors with no recipe tag, or with the tag of the recipe that just
            // started.
            PackageSelectors.OnAdd().Where(entity => !entity.HasComponent<RecipeTagComponent>() || (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName))
            .Subscribe(entity =>
            {
                var pastaPackageSelection = entity.GetComponent<PastaSelectorComponent>();

                // Pasta Package is not in Object Pool? Create Pool.
                if (!Pool.ContainsKey(pastaPackageSelection.CurrentPackage.Value.Pasta))
                {
                    var pools = !Pool.ContainsKey(pastaPackageSelection.CurrentPackage.Value.Pasta) ? new List<GameObject>() : Pool[pastaPackageSelection.CurrentPackage.Value.Pasta];

                    for (int i = 0; i < MaxCount; i++)
                    {
                        var pasta = PrefabFactory.Instantiate(pastaPackageSelection.CurrentPackage.Value.Pasta, transform, true);
                        pasta.transform.localScale *= ScaleFactor;
                        pasta.GetComponent<TransformDataComponent>().LocalScale = pasta.transform.localScale;
                        pasta.SetActive(false);
                        pools.Add(pasta);
                    }

                    // The same list is registered under the prefab, which spawning looks up, and
                    // under the package, replacing any earlier list for that package.
                    Pool.Add(pastaPackageSelection.CurrentPackage.Value.Pasta, pools);

                    if (Pool.ContainsKey(pastaPackageSelection.PastaPackage))
                    {
                        Pool[pastaPackageSelection.PastaPackage] = pools;
                    }
                    else
                    {
                        Pool.Add(pastaPackageSelection.PastaPackage, pools);
                    }
                }
                // We have already created pasta.
                else
                {
                    // Already pooled: deactivate the surviving pieces and point the package key at
                    // the existing list.
                    foreach (var pasta in Pool[pastaPackageSelection.CurrentPackage.Value.Pasta])
                    {
                        if (pasta != null)
                        {
                            pasta.SetActive(false);
                        }
                    }

                    if (Pool.ContainsKey(pastaPackageSelection.PastaPackage))
                    {
                        Pool[pastaPackageSelection.PastaPackage] = Pool[pastaPackageSelection.CurrentPackage.Value.Pasta];
                    }
                    else
                    {
                        Pool.Add(pastaPackageSelection.PastaPackage, Pool[pastaPackageSelection.CurrentPackage.Value.Pasta]);
                    }
                }
            }).AddTo(Disposer).AddTo(PastaDisposer);

            // With no real recipe the pools stay; otherwise every pool is destroyed and removed.
            if (recipeTag.RecipeName == RecipeType.None)
            {
                return;
            }

            // List equality is by reference, so each shared list is destroyed once even though two
            // keys point at it; Keys is copied because removing while enumerating it would throw.
            List<List<GameObject>> destroyed = new List<List<GameObject>>();
            foreach (var key in Pool.Keys.ToList())
            {
                if (!destroyed.Contains(Pool[key]))
                {
                    StartCoroutine(DestroyUtilities.Destroy(Pool[key], 0f));

                    destroyed.Add(Pool[key]);
                }
                Pool.Remove(key);
            }
        }).AddTo(Disposer);

        System.TimeSpan boardDismissalTimer = System.TimeSpan.FromSeconds(1);

        // Re-checks whenever a drag target or Count changes, passing only when no selector drags
        // anything and Count is zero or below; ThrottleFirstFrame lets the first pass through and
        // ignores the next 5 frames.
        packageTargets.Select(_ => true).Merge(Count.DistinctUntilChanged().Select(_ => true)).Where(_ => PackageSelectors.Entities.Select(e1 => e1.GetComponent<DragComponent>().Target.Value).All(target => target == null) && Count.Value <= 0)
            .ThrottleFirstFrame(5).Subscribe(count =>
            {
                EventSystem.Publish(new FinishedPouringPastaEvent());

                MoveToOriginToggle = this.StageToggleEntities.GetStageToggle("PastaSelectionBoard/MoveToOrigin");

                // Added to PastaDisposer, so a recipe start or cleaning reset within the second
                // cancels sending the board back.
                Observable.Timer(boardDismissalTimer).Subscribe(_1 =>
                {
                    if (MoveToOriginToggle == null)
                    {
                        UnityEngine.Debug.LogWarning("MOVE TO ORIGIN TOGGLE IS NULL!");
                    }
                    else
                    {
                        MoveToOriginToggle.isOn.Value = true;
                    }
                }).AddTo(Disposer).AddTo(PastaDisposer);
            }).AddTo(Disposer);

        // Applies the same drag settings to every selector, whatever its recipe.
        PackageSelectors.OnAdd().Subscribe(entity =>
        {
            var pastaPackageSelection = entity.GetComponent<PastaSelectorComponent>();
            var dragComponent = entity.GetComponent<DragComponent>();

            dragComponent.DestroyTargetAfterReleaseFalse = false;
            dragComponent.RenderTouchObjectWhileDragging = false;
        }).AddTo(Disposer);

        Packages.OnAdd().Subscribe(entity =>
        {
            var pastaPackageComponent = entity.GetComponent<PastaPackageComponent>();

            // Opening shows the opened model and starts shake detection with fresh local state;
            // closing swaps the models back, and the TakeWhile checks end the detection streams on
            // their next emission.
            pastaPackageComponent.IsOpened.DistinctUntilChanged().Subscribe(isOpened =>
            {
                if (!isOpened)
                {
                    pastaPackageComponent.OpenedModel.gameObject.SetActive(false);
                    pastaPackageComponent.ClosedModel.gameObject.SetActive(true);
                    return;
                }

                pastaPackageComponent.OpenedModel.gameObject.SetActive(true);
                pastaPackageComponent.ClosedModel.gameObject.SetActive(false);

                Vector3 lastVelocity = Vector3.zero;
                var timer = 0f;
                var counter = 0;
                var isSpawning = false;

                // Resets the slowdown count once shakeTime passes.
                Observable.EveryUpdate().TakeWhile(_ => pastaPackageComponent.IsOpened.Value).Subscribe(_ =>
                {
                    timer += Time.deltaTime;
                    // Ensure that we only register 3 shakes within an alloted time frame.
                    if (timer > shakeTime)
                    {
                        counter = 0;
                        timer = 0;
                    }
                }).AddTo(Disposer).AddTo(pastaPackageComponent.Disposer);

                pastaPackageComponent.transform.ObserveEveryValueChanged(t => t.position).TakeWhile(_ => pastaPackageComponent.IsOpened.Value).Pairwise().Subscribe(pair =>
                {
                    // Despite the name, this is a velocity: the position change divided by the
                    // current frame time, sampled only when the position changes.
                    var distance = (pair.Current - pair.Previous) / Time.deltaTime;

                    // Detection of a shake.
                    if (lastVelocity != Vector3.zero && lastVelocity.magnitude - distance.magnitude > (0.5f * distance.magnitude))
                    {
                        // The window starts at the first slowdown, so the default three slowdowns
                        // must fall within 0.8 seconds of it.
                        if (counter == 0)
                        {
                            timer = 0;
                        }
                        counter++;
                        // isSpawning stops a new burst from starting while one is still running.
                        if (counter >= shakeJudge && !isSpawning)
                        {
                            counter = 0;
                            timer = 0;
                            isSpawning = true;

                            var pastaCount = 0;
                            // The integer Range excludes its maximum, so a SpawnNum of 4 gives 1
                            // to 3 pieces, and a SpawnNum of 1 gives 1.
                            var spawnNum = Random.Range(1, pastaPackageComponent.SpawnNum);
                            var spawnTimer = 0f;
                            var spawnTime = Random.Range(pastaPackageComponent.SpawnInterval.MinValue, pastaPackageComponent.SpawnInterval.MaxValue);

                            // The burst ends after spawnNum pieces or once Count reaches zero, and
                            // completing clears isSpawning; pastaCount grows only when a piece is
                            // taken, so with an empty pool it keeps polling each frame.
                            Observable.EveryUpdate().TakeWhile(_ => pastaCount < spawnNum && Count.Value > 0).DoOnCompleted(()=>
                            {
                                isSpawning = false;
                            }).Subscribe(unused =>
                            {
                                spawnTimer += Time.deltaTime;

                                if (spawnTimer > spawnTime)
                                {
                                    // After a reset has removed this prefab's pool, nothing
                                    // spawns.
                                    if (Pool.TryGetValue(pastaPackageComponent.Pasta, out SelectedPastas))
                                    {
                                        GameObject pasta = null;

                                        // Unity's overloaded equality makes destroyed pieces
                                        // compare as null, so the first live piece is taken and
                                        // the dead ones before it are pruned.
                                        foreach (var selectedPasta in SelectedPastas)
                                        {
                                            if (selectedPasta != null)
                                            {
                                                pasta = selectedPasta;
                                                break;
                                            }
                                            RemovePastas.Add(selectedPasta);
                                        }

                                        foreach (var removePasta in RemovePastas)
                                        {
                                            SelectedPastas.Remove(removePasta);
                                        }
                                        RemovePastas.Clear();

                                        if (pasta != null)
                                        {
                                            // Wakes the physics with a random spin of up to 5 on
                                            // each axis and makes the collider a trigger.
                                            var rigid = pasta.GetComponentInChildren<Rigidbody>();
                                            rigid.isKinematic = false;
                                            rigid.angularVelocity = new Vector3(Random.Range(-5f, 5f), Random.Range(-5f, 5f), Random.Range(-5f, 5f));
                                            var collider = pasta.GetComponentInChildren<Collider>();
                                            collider.isTrigger = true;

                                            pasta.transform.position = pastaPackageComponent.transform.position;

                                            // The timer resets and a new interval is drawn only
                                            // after a successful spawn.
                                            spawnTimer = 0;
                                            spawnTime = Random.Range(pastaPackageComponent.SpawnInterval.MinValue, pastaPackageComponent.SpawnInterval.MaxValue);

                                            pasta.SetActive(true);

                                            // Taken out of the pool while active so it is not
                                            // handed out twice.
                                            SelectedPastas.Remove(pasta);
                                            Pool[pastaPackageComponent.Pasta] = SelectedPastas;

                                            // When the spawned piece is destroyed, outside of
                                            // quitting, an inactive replacement joins the pool and
                                            // Count goes back to MaxCount.
                                            var disposer = pasta.OnDestroyAsObservable().Subscribe(_ =>
                                            {
                                                if (EcsApplication.IsQuitting)
                                                {
                                                    return;
                                                }
                                                Count.Value = MaxCount;

                                                var newPasta = PrefabFactory.Instantiate(pastaPackageComponent.Pasta, transform, true);
                                                newPasta.transform.localScale *= ScaleFactor;
                                                newPasta.GetComponent<TransformDataComponent>().LocalScale = newPasta.transform.localScale;
                                                newPasta.SetActive(false);
                                                Pool[pastaPackageComponent.Pasta].Add(newPasta);
                                            }).AddTo(Disposer).AddTo(pastaPackageComponent.Disposer).AddTo(PastaDisposer);

                                            // Only buoyant pieces are checked; pieces without
                                            // BuoyancyComponent never change Count.
                                            var buoyantComponent = pasta.GetComponent<BuoyancyComponent>();

                                            if (buoyantComponent != null)
                                            {
                                                // After 2 seconds a piece with no water is returned
                                                // inactive to the pool, with the destroy handler
                                                // disposed so no replacement is made; a piece in
                                                // water lowers Count by one.
                                                Observable.Timer(System.TimeSpan.FromSeconds(2)).Subscribe(_ =>
                                                {
                                                    if (buoyantComponent.Water.Value == null)
                                                    {
                                                        disposer.Dispose();

                                                        pasta.transform.SetParent(transform);
                                                        rigid.isKinematic = true;
                                                        collider.isTrigger = false;
                                                        pasta.SetActive(false);

                                                        // A reset may have removed the pool since; the
                                                        // piece is then destroyed like the pool was.
                                                        List<GameObject> pool;
                                                        if (Pool.TryGetValue(pastaPackageComponent.Pasta, out pool))
                                                        {
                                                            pool.Add(pasta);
                                                        }
                                                        else
                                                        {
                                                            Destroy(pasta);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Count.Value--;
                                                    }
                                                }).AddTo(Disposer).AddTo(pastaPackageComponent.Disposer).AddTo(buoyantComponent.Disposer);
                                            }

                                            EventSystem.Publish(new PastaAddRecord(pasta));

                                            pastaCount++;
                                        }
                                    }
                                }
                            }).AddTo(Disposer).AddTo(pastaPackageComponent.Disposer);
                        }
                    }
                    // Updated on every sample, including samples that just started a burst.
                    lastVelocity = distance;
                }).AddTo(Disposer).AddTo(pastaPackageComponent.Disposer);
            }).AddTo(Disposer).AddTo(pastaPackageComponent.Disposer);
        }).AddTo(Disposer);
    }
}

/// <summary>
/// Carries the object passed to its constructor.
/// </summary>
public class CheeseAddRecord
{
    public GameObject Target;
    public CheeseAddRecord(GameObject target)
    {
        Target = target;
    }
}
