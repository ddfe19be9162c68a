/*
 * Drives the sandwich recipe's bread handling. It waits until the sandwich plate, its absorb and
 * add-dish toggles, a knife entity and camera readiness have all arrived. It then reacts to
 * Sandwich progression events by step and stage: spawning a copy of the chosen bread prefab,
 * tweening it to the cutting spot, enabling the bread knife, placing and stacking the cut halves,
 * and lifting absorbed items. Each added bread entity also gets selection handling and a tween
 * that separates its halves. The references cached in the dependency callback and the drag values
 * saved in Step3 Stage1 are shared state that later branches rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using Zenject;
using Object = UnityEngine.Object;

public class SandwichSystem : SystemBehaviour
{
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    public GameObject[] BreadPrefabs;
    public GameObject selectedPrefab;

    [SerializeField]
    private List<GameObject> InstantiatedBread = new List<GameObject>();

    private IGroup BreadEntities;
    private IGroup KnifeEntities;

    public Transform CuttingTarget;
    public Transform UpperHalfTarget;
    public Transform LowerHalfTarget;

    private StageToggle sandwichPlate;
    private AbsorbComponent absorbComponent;
    private ContainerComponent containerComponent;
    private AddDishComponent addDishComponent;
    private KnifeComponent knifeComponent;

    [SerializeField]
    private BoolReactiveProperty DependenciesLoaded = new BoolReactiveProperty();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        BreadEntities = CreateGroup(typeof(BreadComponent));
        KnifeEntities = CreateGroup(typeof(KnifeComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // CombineLatest emits only after every one of the five sources has produced a value, then
        // again whenever any source emits, refreshing the cached references each time. The
        // projection returns true only to satisfy the signature; the side effects are what matter.
        Observable.CombineLatest(StageToggleEntities.GetStageToggleAsync("SandwichPlate", true), StageToggleEntities.GetStageToggleAsync("SandwichPlate/Container/Absorb", true), StageToggleEntities.GetStageToggleAsync("SandwichPlate/Container/AddDish", true), KnifeEntities.OnAdd(), StreamSystem.CameraReady, (sandwichPlate, absorbToggle, addDishToggle, knifeEntity, cameraEntity) => 
        {
            this.sandwichPlate = sandwichPlate;
            absorbComponent = absorbToggle.GetComponent<AbsorbComponent>();
            containerComponent = absorbToggle.GetComponent<ContainerComponent>();
            addDishComponent = addDishToggle.GetComponent<AddDishComponent>();
            knifeComponent = knifeEntity.GetComponent<KnifeComponent>();
            DependenciesLoaded.Value = this.sandwichPlate != null && absorbComponent != null && containerComponent != null && addDishComponent != null && knifeComponent != null;
            return true;
        }).Subscribe().AddTo(Disposer);

        // Step3 Stage1 stores the upper half's drag values here and Stage2 and Stage3 write them
        // back, so Stage1 must run first within the same enable.
        var drag = 0f;
        var angularDrag = 0f;

        // Each Sandwich event is held until DependenciesLoaded is true. StartWith replays the
        // current value, Where lets only true through, and FirstOrDefault completes after that
        // first true, so an event arriving after loading passes straight through.
        StreamSystem.ProgressionStream.Where(x => x.RecipeName == RecipeType.Sandwich).SelectMany(e => DependenciesLoaded.DistinctUntilChanged().StartWith(DependenciesLoaded.Value).Where(value => value).FirstOrDefault().Select(_ => e)).Subscribe(evt => 
        {
            // Reset: the halves of every bread entity and all spawned copies are destroyed.
            if (evt.State.Step == Step.None)
            {
                foreach (var bread in BreadEntities.Entities.Where(e => e.HasComponent<BreadComponent>()).Select(e => e.GetComponent<BreadComponent>()))
                {
                    Destroy(bread.LowerHalfBread);
                    Destroy(bread.UpperHalfBread);
                }

                InstantiatedBread.ForEachRun(go => Destroy(go));
                InstantiatedBread.Clear();
            }
            else if (evt.State.Step == Step.Step1 && evt.State.Stage == Stage.Stage1)
            {
                // Returns to the selection screen: copies are removed, no prefab is remembered,
                // the knife is put away, and every original bread is shown again unselected.
                InstantiatedBread.ForEachRun(go => Destroy(go));
                InstantiatedBread.Clear();
                selectedPrefab = null;
                knifeComponent.Type.Value = KnifeType.None;

                foreach (var component in BreadEntities.Entities.Select(e => e.GetComponent<BreadComponent>()))
                {
                    component.IsSelected.Value = false;
                    component.gameObject.SetActive(true);
                }

            }
            else if (evt.State.Step == Step.Step1 && evt.State.Stage == Stage.Stage2)
            {
                InstantiatedBread.ForEachRun(go => Destroy(go));
                InstantiatedBread.Clear();

                // Takes the first bread entity whose IsSelected is true; this is null when nothing
                // has been picked.
                var selected = BreadEntities.Entities
                    .Select(e => e.GetComponent<BreadComponent>())
                    .Where(l => l.IsSelected.Value)
                    .FirstOrDefault();

                // A prefab chosen earlier is kept, so re-entering this stage respawns the same
                // bread. Otherwise the prefab whose name equals the selected bread's name is used;
                // with no selection, nothing is spawned.
                if (selectedPrefab == null)
                {
                    selectedPrefab = BreadPrefabs.Where(
                        y => selected != null && y.name.Equals(selected.name)).FirstOrDefault();
                }

                if (selectedPrefab != null)
                {
                    // Anything already absorbed into the container is cleared before the new bread
                    // appears.
                    absorbComponent.Items.ForEachRun(x => { if (x != null) Destroy(x); });

                    var instantiated = PrefabFactory.Instantiate(
                        selectedPrefab,
                        transform,
                        true
                    );
                    // The copy is recorded and marked selected, and its BreadComponent becomes the
                    // selected one used in the lookup below.
                    InstantiatedBread.Add(instantiated);
                    selected = instantiated.GetComponent<BreadComponent>();
                    selected.IsSelected.Value = true;

                    // Finds an original bread whose name is a prefix of the copy's name and hides
                    // it, so only the copy is visible.
                    var unselected = BreadEntities.Entities
                        .Select(e => e.GetComponent<BreadComponent>().gameObject)
                        .Where(b => selected.name.StartsWith(b.name) && b != selected)
                        .FirstOrDefault();
                    if (unselected != null)
                    {
                        unselected.gameObject.SetActive(false);
                    }

                    // The knife becomes a bread knife only after the one-second move finishes, so
                    // cutting cannot start mid-flight. The rotation runs alongside over the same
                    // second.
                    instantiated.transform.DOMove(CuttingTarget.position, 1f)
                        .OnComplete(() => 
                        {
                            knifeComponent.Type.Value = KnifeType.BreadKnife;
                        });
                    instantiated.transform.DORotate(CuttingTarget.eulerAngles, 1f);
                }

            }
            else if (evt.State.Step == Step.Step2)
            {
                knifeComponent.Type.Value = KnifeType.None;
            }
            else if (evt.State.Step == Step.Step3 && evt.State.Stage == Stage.Stage1)
            {
                // The first spawned copy is the bread being assembled; this branch and the next
                // two expect it to exist with both halves.
                var bc = InstantiatedBread.Select(go => go.GetComponent<BreadComponent>()).FirstOrDefault();

                // The upper half is frozen, moved to the default layer and has its collider turned
                // off. Its drag values are saved for Stage2 and Stage3.
                var rb = bc.UpperHalfBread.GetComponent<Rigidbody>();
                rb.isKinematic = true;
                bc.UpperHalfBread.layer = LayerUtilities.DefaultLayer;
                drag = rb.drag;
                angularDrag = rb.angularDrag;
                bc.UpperHalfBread.GetComponent<BoxCollider>().enabled = false;

                rb = bc.LowerHalfBread.GetComponent<Rigidbody>();
                rb.isKinematic = true;
                // The lower half's world-space renderer bounds give its footprint: size.x feeds
                // ShapeX and size.z feeds Shape.
                var renderer = bc.LowerHalfBread.GetComponent<MeshRenderer>();
                var halfLength = renderer.bounds.size.x;
                var halfWidth = renderer.bounds.size.z;

                // The last key time is read before Shape is replaced, and ShapeX reuses it. Both
                // curves become flat from 0 to that time at half the size plus 10%; for example, a
                // depth of 0.2 gives 0.2 * 0.5 * 1.1 = 0.11.
                var keyMaxShape = containerComponent.Shape.keys[containerComponent.Shape.keys.Length - 1].time;
                containerComponent.Shape = new AnimationCurve(
                    new Keyframe(0f, halfWidth * 0.5f * 1.1f), 
                    new Keyframe(keyMaxShape, halfWidth * 0.5f * 1.1f)
                );

                containerComponent.ShapeX = new AnimationCurve(
                    new Keyframe(0f, halfLength * 0.5f * 1.1f),
                    new Keyframe(keyMaxShape, halfLength * 0.5f * 1.1f)
                );
            }
            else if (evt.State.Step == Step.Step3 && evt.State.Stage == Stage.Stage2)
            {
                var bc = InstantiatedBread.Select(go => go.GetComponent<BreadComponent>()).FirstOrDefault();

                // Both halves are placed at their targets with only the copy root's yaw kept, so
                // they lie flat. The upper half stays kinematic and gets its saved drag back.
                var upper = bc.UpperHalfBread.GetComponent<Rigidbody>();
                upper.isKinematic = true;
                upper.drag = drag;
                upper.angularDrag = angularDrag;
                bc.UpperHalfBread.transform.position = UpperHalfTarget.position;
                bc.UpperHalfBread.transform.eulerAngles = new Vector3(0, bc.transform.rotation.eulerAngles.y, 0);

                bc.LowerHalfBread.transform.position = LowerHalfTarget.position;
                bc.LowerHalfBread.transform.eulerAngles = new Vector3(0, bc.transform.rotation.eulerAngles.y, 0);
            }
            else if (evt.State.Step == Step.Step3 && evt.State.Stage == Stage.Stage3)
            {
                var bread = InstantiatedBread.Select(go => go.GetComponent<BreadComponent>()).FirstOrDefault();

                var upper = bread.UpperHalfBread.GetComponent<Rigidbody>();
                upper.isKinematic = true;
                upper.drag = drag;
                upper.angularDrag = angularDrag;

                // The target is 0.2 units above the lower half. After the one-second move, the
                // upper half becomes a free physics body on the food layer with its collider back
                // on.
                var position = new Vector3(bread.LowerHalfBread.transform.position.x, bread.LowerHalfBread.transform.position.y + 0.2f, bread.LowerHalfBread.transform.position.z);
                bread.UpperHalfBread.transform.DOMove(position, 1f)
                .OnComplete(() =>
                {
                    upper.isKinematic = false;
                    upper.constraints = RigidbodyConstraints.None;
                    bread.UpperHalfBread.layer = LayerUtilities.FoodLayerBase;
                    bread.UpperHalfBread.GetComponent<BoxCollider>().enabled = true;

                     // While the upper half is free, each rotation change is checked, and a tilt
                     // over 15 degrees on x or z freezes it. Once it is frozen, TakeWhile ends the
                     // watch at the next change. Disposing either this system's or the plate's
                     // Disposer also stops it.
                     bread.UpperHalfBread.transform.ObserveEveryValueChanged(t => t.eulerAngles)
                         .TakeWhile(_ => !upper.isKinematic)
                         .Subscribe(v => 
                         {
                             // Euler angles run 0 to 360, so each is mapped to -180..180 before
                             // this check.
                             if (Mathf.Abs(Mathf.DeltaAngle(0f, v.x)) > 15f || Mathf.Abs(Mathf.DeltaAngle(0f, v.z)) > 15f)
                             {
                                upper.isKinematic = true;
                                upper.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
                             }
                         })
                         .AddTo(Disposer)
                         .AddTo(sandwichPlate.Disposer);

                    // These events are published right after the half is released; the second
                    // carries array snapshots of the absorb component's outside and inside items.
                    EventSystem.Publish(new CheckInContainerEvent());
                    EventSystem.Publish(new WillRemoveEvent(absorbComponent.OutsideItems.ToArray(), absorbComponent.Items.ToArray()));

                });

                // Separately, any collision of the upper half is acted on 1.5 seconds later and
                // freezes it. Because TakeWhile runs after the delay, it only acts if the half is
                // still free at that point.
                bread.UpperHalfBread.OnCollisionEnterAsObservable()
                .Delay(TimeSpan.FromSeconds(1.5f))
                .TakeWhile(_ => !upper.isKinematic)
                .Subscribe(c => 
                {
                    upper.isKinematic = true;
                    upper.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
                })
                .AddTo(Disposer)
                .AddTo(sandwichPlate.Disposer);
            }
            else if (evt.State.Step == Step.Step4 && evt.State.Stage == Stage.Stage1)
            {
                var dc = InstantiatedBread.Select(go => go.GetComponent<BreadComponent>()).FirstOrDefault();

                // Without the plate model this step ends here, and the timer below is never
                // started.
                var sourcePlate = StageToggleEntities.GetStageToggle("SandwichPlateModel");

                if (sourcePlate == null)
                {
                    return;
                }

                // Each absorbed item is raised by half the plate model's height; for example, an
                // extents.y of 0.03 lifts every item by 0.03 units.
                var plateBoundsExtendsY = sourcePlate.GetComponent<MeshRenderer>().bounds.extents.y;

                foreach (var item in absorbComponent.Items)
                {
                    item.transform.position += new Vector3(0, plateBoundsExtendsY, 0);
                }

                // After five seconds a RemoveCacheEvent is published, unless the system's Disposer
                // is disposed first.
                Observable.Timer(TimeSpan.FromSeconds(5))
                .Subscribe(_ => 
                {
                   EventSystem.Publish(new RemoveCacheEvent());
                })
                .AddTo(Disposer);
            }
        })
        .AddTo(Disposer);

        // Bread entities are set up only after loading, through the same gate as the progression
        // stream, because the subscriptions below attach to sandwichPlate.Disposer.
        BreadEntities.OnAdd()
        .SelectMany(e => DependenciesLoaded.DistinctUntilChanged().StartWith(DependenciesLoaded.Value).Where(value => value).FirstOrDefault().Select(_ => e))
        .Subscribe(entity => 
        {
            var component = entity.GetComponent<ViewComponent>();
            var bread = entity.GetComponent<BreadComponent>();

            // One second after the full bread is disabled, both halves tween to their targets over
            // a second, keeping only the bread root's yaw.
            bread.FullBread.OnDisableAsObservable()
            .Delay(TimeSpan.FromSeconds(1))
            .Subscribe(_ => 
            {
                bread.LowerHalfBread.transform.DOMove(LowerHalfTarget.position, 1f);
                bread.LowerHalfBread.transform.DORotate(new Vector3(0, bread.transform.eulerAngles.y, 0), 1f);

                bread.UpperHalfBread.transform.DOMove(UpperHalfTarget.position, 1f);
                bread.UpperHalfBread.transform.DORotate(new Vector3(0, bread.transform.eulerAngles.y, 0), 1f);
            })
            .AddTo(Disposer)
            .AddTo(component.Disposer)
            .AddTo(sandwichPlate.Disposer);

            // Selection handling is wired only for entities that carry an Animator.
            var animator = entity.GetComponent<Animator>();

            if (animator != null)
            {
                // Selecting a bread clears IsSelected on every other bread entity, which keeps at
                // most one selected. Deselection skips the animator when it has no controller.
                bread.IsSelected.DistinctUntilChanged().Subscribe(b => 
                {
                    if (b)
                    {
                        animator.Select();
                        foreach (var e in BreadEntities.Entities)
                        {
                            if (e.Equals(entity))
                            {
                                continue;
                            }
                            e.GetComponent<BreadComponent>().IsSelected.Value = false;
                        }
                    }
                    else
                    {
                        if (animator.runtimeAnimatorController != null)
                        {
                            animator.Deselect();
                        }
                    }

                })
                .AddTo(Disposer)
                .AddTo(component.Disposer)
                .AddTo(sandwichPlate.Disposer);

                // Clicks only select. A bread loses selection only when another bread is selected
                // or on the Step1 Stage1 reset.
                bread.OnPointerClickAsObservable().Where(_ => !bread.IsSelected.Value)
                .Subscribe(e => 
                {
                    bread.IsSelected.Value = true;
                })
                .AddTo(Disposer)
                .AddTo(component.Disposer)
                .AddTo(sandwichPlate.Disposer);
            }

        })
        .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Spawned copies are destroyed on disable, so a later enable starts without them.
        InstantiatedBread.ForEachRun(go => Destroy(go));
        InstantiatedBread.Clear();
    }
}
