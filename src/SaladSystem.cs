/*
 * Runs an interactive salad-making stage. Once the bowl, its absorb and add-dish toggles and the
 * camera have all emitted, it listens to salad recipe progression and wires behaviour onto each
 * lettuce head entity. Progression steps reset or spawn a copy of the selected head, or publish
 * container-check, removal and cache events. For each head it keeps selection exclusive, turns the
 * head as leaves are removed, and lets the user pull a leaf toward an input anchor and drop it
 * there. A shared isReadyToDrag flag, raised 1.5 s after a head is spawned, gates all leaf
 * dragging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Random = UnityEngine.Random;

public class SaladSystem : SystemBehaviour
{
    /// <summary>
    /// Assigned inside the CombineLatest callback; the drag handlers that read it are only created
    /// inside that same callback, after the assignment.
    /// </summary>
    private Camera MainCamera;
    public GameObject[] LettucePrefabs;
    public GameObject selectedPrefab;
    public Vector3 LeafDragOffset;
    /// <summary>
    /// Copies spawned at Step1/Stage2; destroyed and cleared on Step.None, on Step1/Stage1 and
    /// before each new spawn at Step1/Stage2.
    /// </summary>
    public List<GameObject> InstantiatedLettuce = new List<GameObject>();

    /// <summary>
    /// Duration of the move that carries a released leaf into the input anchor.
    /// </summary>
    [SerializeField] private float LeafTweenTime = 0.5f;

    [Inject] public StageToggleEntities StageToggleEntities { get; set; }
    [Inject] StreamSystem StreamSystem { get; set; }

    private IGroup LettuceEntities;
    public Transform LettuceParent;
    /// <summary>
    /// Shared by every lettuce head, so a leaf removal on any head kills whatever rotation is still
    /// running.
    /// </summary>
    private Tween LettuceRotationTween;
    private Tween LettuceMovementTween;

    /// <summary>
    /// Initializes the specified event system.
    /// </summary>
    /// <param name="eventSystem">The event system.</param>
    /// <param name="poolManager">The pool manager.</param>
    /// <param name="groupFactory">The group factory.</param>
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Matches entities that carry all three components; its Entities are scanned for selection
        // and hiding, and OnAdd drives the per-head wiring below.
        LettuceEntities = CreateGroup(typeof(LettuceComponent), typeof(ViewComponent), typeof(InteractableComponent));
    }

    /// <summary>
    /// Called when [enable].
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // Local flag captured by every closure below; false until the spawn timer fires, and reset
        // to false on Step1/Stage1 and Step1/Stage2.
        var isReadyToDrag = new BoolReactiveProperty();

        // Get game object that support interacting
        var bowlPlateAsync = StageToggleEntities.GetStageToggleAsync("Bowl", true);
        var absorbToggleAsync = StageToggleEntities.GetStageToggleAsync("Bowl/Container/Absorb", true);
        var addDishToggleAsync = StageToggleEntities.GetStageToggleAsync("Bowl/Container/AddDish", true);

        // Delay between spawning the selected head's copy and allowing leaves to be dragged.
        var lettuceTimer = TimeSpan.FromSeconds(1.5);
        // CombineLatest emits only after all four sources have emitted, and again whenever any of
        // them emits later, which would rerun this whole setup and add another set of
        // subscriptions.
        Observable.CombineLatest(bowlPlateAsync, absorbToggleAsync, addDishToggleAsync, StreamSystem.CameraReady, (bowlPlate, absorbToggle, addDishToggle, cameraEntity) =>
        {
            // Anchor used both as the pull direction target and as the destination of released
            // leaves.
            var inputAnchor = addDishToggle.GetComponent<AddDishComponent>().InputAnchor;
            MainCamera = cameraEntity.GetComponent<Camera>();

            StreamSystem.ProgressionStream.Where(e => e.RecipeName == RecipeType.Salad)
                .Subscribe(x =>
                {
                    // Only the spawned copies are removed here; selection, selectedPrefab and the
                    // drag flag keep their values.
                    if (x.State.Step == Step.None)
                    {
                        InstantiatedLettuce.ForEachRun(go => Destroy(go));
                        InstantiatedLettuce.Clear();
                    }
                    else if (x.State.Step == Step.Step1 && x.State.Stage == Stage.Stage1)
                    {
                        // Full reset: copies are destroyed, the remembered prefab is forgotten,
                        // dragging is disabled and every head in the group is reactivated,
                        // including one hidden at Stage2.
                        InstantiatedLettuce.ForEachRun(go => Destroy(go));
                        InstantiatedLettuce.Clear();
                        selectedPrefab = null;
                        isReadyToDrag.Value = false;
                        LettuceEntities.Entities.Select(e => e.GetComponent<LettuceComponent>().gameObject).ToArray()
                            .ForEachRun(g => g.SetActive(true));
                    }
                    else if (x.State.Step == Step.Step1 && x.State.Stage == Stage.Stage2)
                    {
                        InstantiatedLettuce.ForEachRun(g => Destroy(g));
                        InstantiatedLettuce.Clear();
                        isReadyToDrag.Value = false;
                        // The absorb toggle stays off until the timer below turns it back on.
                        absorbToggle.IsOn = false;

                        // The first head whose IsSelected is true; its animator is read from the
                        // original head before lettuce is repointed to the copy.
                        var selectLettuce = LettuceEntities.Entities.Where(e => e.GetComponent<LettuceComponent>().IsSelected.Value).FirstOrDefault();
                        var lettuce = selectLettuce.GetComponent<LettuceComponent>();
                        var animator = selectLettuce.GetComponent<Animator>();
                        if (selectedPrefab == null)
                        {
                            // The prefab whose name equals the selected head's GameObject name is
                            // chosen once and reused on later Stage2 entries until Stage1 clears
                            // it.
                            selectedPrefab = LettucePrefabs
                                                .Where(prefab => lettuce != null && prefab.name.Equals(lettuce.name))
                                                .FirstOrDefault();
                        }
                        if (selectedPrefab != null)
                        {
                            // Tracked in InstantiatedLettuce so every later reset destroys it.
                            var go = PrefabFactory.Instantiate(selectedPrefab, LettuceParent, true);
                            InstantiatedLettuce.Add(go);

                            // From here lettuce is the copy's component; it is marked selected
                            // while the original's animator is deselected.
                            lettuce = go.GetComponent<LettuceComponent>();
                            lettuce.IsSelected.Value = true;
                            if (animator != null && animator.runtimeAnimatorController != null)
                            {
                                animator.Deselect();
                            }

                            // Finds a group head whose name the copy's name starts with and that
                            // is not the copy itself, e.g. a copy named "Romaine(Clone)" matches a
                            // head named "Romaine"; that original is hidden so only the copy
                            // shows.
                            var inActiveLettuce = LettuceEntities.Entities.Select(e => e.GetComponent<LettuceComponent>().gameObject)
                                                        .Where(b => go.name.StartsWith(b.name) && b != go)
                                                        .FirstOrDefault();
                            if(inActiveLettuce != null)
                            {
                                inActiveLettuce.gameObject.SetActive(false);
                            }

                            // After 1.5 s dragging is enabled and the absorb toggle is switched
                            // back on; the timer is disposed if the system or bowl is disposed
                            // first.
                            Observable.Timer(lettuceTimer)
                                .Subscribe(_ =>
                                {
                                    isReadyToDrag.Value = true;
                                    absorbToggle.IsOn = true;
                                }).AddTo(Disposer, bowlPlate.Disposer);
                        }
                    }
                    else if (x.State.Step == Step.Step3 && x.State.Stage == Stage.Stage3)
                    {
                        // The check event is published before the removal event; ToArray snapshots
                        // the outside and inside item lists so later changes do not alter the
                        // event.
                        var absorb = absorbToggle.GetComponent<AbsorbComponent>();
                        EventSystem.Publish(new CheckInContainerEvent());
                        EventSystem.Publish(new WillRemoveEvent(absorb.OutsideItems.ToArray(), absorb.Items.ToArray()));
                    }
                    else if(x.State.Step == Step.Step4)
                    {
                        // Publishes the cache removal 5 s after Step4; disposing the system first
                        // cancels it.
                        Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(a => EventSystem.Publish(new RemoveCacheEvent())).AddTo(Disposer);
                    }

                }).AddTo(Disposer, bowlPlate.Disposer);

            // Per-head wiring; these subscriptions are also tied to the entity's view disposer so
            // they end with that view.
            LettuceEntities.OnAdd().Subscribe(entity =>
            {
                var viewComponent = entity.GetComponent<ViewComponent>();
                var lettuce = entity.GetComponent<LettuceComponent>();
                var interactable = entity.GetComponent<InteractableComponent>();
                var animator = entity.GetComponent<Animator>();

                // DistinctUntilChanged means only a false-to-true change switches the absorb
                // toggle on, once per head.
                isReadyToDrag.DistinctUntilChanged()
                    .Subscribe(b => {
                        if (b)
                        {
                            absorbToggle.IsOn = true;
                        }
                    }).AddTo(Disposer, viewComponent.Disposer, bowlPlate.Disposer);

                // ObserveEveryValueChanged polls Leaves.Count each frame and Skip(1) drops the
                // starting value, so the head turns only on a change: a count going from 5 to 4
                // adds RotateDegree around local Y over 0.5 s.
                lettuce.Leaves.ObserveEveryValueChanged(a => a.Count)
                    .Skip(1)
                    .Subscribe(count =>
                   {
                       if (LettuceRotationTween != null)
                       {
                           LettuceRotationTween.Kill();
                       }

                       // When no leaves remain, the head is not turned. It is destroyed once the
                       // last leaf's move tween completes, so that leaf is not lost with it.
                       if (count == 0)
                       {
                           return;
                       }
                       Vector3 dir = new Vector3(0, lettuce.RotateDegree, 0);
                       LettuceRotationTween = lettuce.transform.DOLocalRotate(dir, 0.5f, RotateMode.LocalAxisAdd);
                   }).AddTo(Disposer, viewComponent.Disposer, bowlPlate.Disposer);

                // Selecting one head clears IsSelected on every other head in the group, whose own
                // subscriptions then deselect their animators; the group is iterated directly, not
                // copied.
                lettuce.IsSelected.DistinctUntilChanged()
                .Subscribe(b =>
                {
                    if (b)
                    {
                        if (animator != null)
                        {
                            animator.Select();
                        }

                        foreach(var otherEntity in LettuceEntities.Entities)
                        {
                            if (otherEntity.Equals(entity))
                            {
                                continue;
                            }
                            otherEntity.GetComponent<LettuceComponent>()
                                       .IsSelected.Value = false;
                        }
                    }
                    else
                    {
                        if (animator != null && animator.runtimeAnimatorController != null)
                        {
                            animator.Deselect();
                        }
                    }
                }).AddTo(Disposer, viewComponent.Disposer, bowlPlate.Disposer);

                // A click selects the head only when it is not already selected and is currently
                // interactable.
                lettuce.OnPointerClickAsObservable()
                    .Where(
                        e => lettuce.IsSelected.Value == false
                            && interactable.IsInteractable.Value)
                    .Subscribe(e => {
                        lettuce.IsSelected.Value = true;
                    }).AddTo(Disposer, viewComponent.Disposer, bowlPlate.Disposer);


                // Handlers are attached only to leaves present when the entity is added; isPicked
                // is per leaf and shared by that leaf's drag and end-drag handlers.
                for (int i = 0; i < lettuce.Leaves.Count; i++)
                {
                    var leaf = lettuce.Leaves[i];
                    var isPicked = false;

                    // Drag events count only while this head is selected and the drag flag is up.
                    leaf.OnDragAsObservable()
                            .Where(e => lettuce.IsSelected.Value && isReadyToDrag.Value)
                            .Subscribe(e =>
                            {
                                Vector3 worldPos = e.pointerCurrentRaycast.worldPosition;

                                // Before picking, the hit point is projected to screen, stepped
                                // back by this frame's pointer delta and projected back, giving
                                // the world-space drag vector Dir; its dot with the unit direction
                                // from leaf to anchor measures movement toward the anchor. With
                                // PickForce 0.2, a 0.3-long drag straight at the anchor gives 0.3
                                // and picks the leaf, while a sideways drag gives about 0.
                                if (!isPicked)
                                {
                                    var worldToScreenPos = MainCamera.WorldToScreenPoint(worldPos);
                                    var pointerPos = MainCamera.ScreenToWorldPoint(new Vector3(worldToScreenPos.x - e.delta.x, worldToScreenPos.y - e.delta.y, worldToScreenPos.z));
                                    Vector3 Dir = worldPos - pointerPos;
                                    Vector3 pullDir = (inputAnchor.InputAnchor.position - leaf.position).normalized;

                                    float dot = Vector3.Dot(Dir, pullDir);

                                    if (dot > lettuce.PickForce)
                                    {
                                        isPicked = true;
                                        EventSystem.Publish(new PulledLettuceLeafEvent());
                                    }
                                }
                                else
                                {
                                    // Once picked, the pointer is projected at the leaf's screen
                                    // depth and its height is fixed at the head's Y plus
                                    // LeafDragOffset.y, so the leaf slides in a horizontal plane.
                                    var worldToScreenPos = MainCamera.WorldToScreenPoint(leaf.position);
                                    var dragWorldPosition = MainCamera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, worldToScreenPos.z));
                                    dragWorldPosition = new Vector3(dragWorldPosition.x, lettuce.transform.position.y + LeafDragOffset.y, dragWorldPosition.z);
                                    // Lerp clamps t to 1, so at 60 fps (t about 1.67) the leaf
                                    // snaps to the pointer; only above 100 fps does it move part
                                    // of the way.
                                    leaf.position = Vector3.Lerp(leaf.position, dragWorldPosition, Time.deltaTime * 100f);
                                }
                            }).AddTo(Disposer, viewComponent.Disposer, bowlPlate.Disposer);


                    // Acts only for a picked leaf still in Leaves, so a leaf already removed
                    // ignores further releases; isPicked is never reset.
                    leaf.OnEndDragAsObservable()
                        .Where(e => isPicked && lettuce.Leaves.Contains(leaf))
                        .Subscribe(e =>
                        {
                            // GetComponentsInChildren includes the leaf itself, so it is filtered
                            // out; a leaf with no children returns below and stays in Leaves.
                            var subLeaves = leaf.GetComponentsInChildren<Transform>()
                                                .Where(t => t != leaf)
                                                .ToArray();

                            if (lettuce == null)
                            {
                                return;
                            }

                            if (subLeaves == null || subLeaves.Length == 0)
                            {
                                return;
                            }

                            // One RecordLettuceAdd is published per child before the leaf starts
                            // moving.
                            for (int j = 0; j < subLeaves.Length; j++)
                            {
                                var subLeaf = subLeaves[j];
                                // Record lettuce added to container
                                EventSystem.Publish(new RecordLettuceAdd(subLeaf.gameObject));
                            }

                            // Removing the leaf changes Leaves.Count. The count watcher then turns
                            // the head while leaves remain.
                            lettuce.Leaves.Remove(leaf);
                            // Read right after removal, e.g. one leaf left, removed, count 0, so
                            // this is the last leaf.
                            var isLastLeaf = lettuce.Leaves.Count == 0;

                            // The null checks in the completion callback use Unity's overloaded
                            // ==, which also treats destroyed objects as null.
                            leaf.transform.DOMove(inputAnchor.InputAnchor.position, LeafTweenTime)
                                          .OnComplete(() =>
                                          {
                                              if ( leaf == null )
                                              {
                                                  return;
                                              }

                                              if (lettuce == null)
                                              {
                                                  return;
                                              }

                                              if (subLeaves == null || subLeaves.Length == 0)
                                              {
                                                  return;
                                              }

                                              for ( int j = 0; j < subLeaves.Length; j++ )
                                              {
                                                  var subLeaf = subLeaves[j];
                                                  // Each child becomes physics-driven with a random
                                                  // spin of up to 5 rad/s per axis and gets a box
                                                  // collider built from its mesh.
                                                  var rb = subLeaf.GetComponent<Rigidbody>();
                                                  rb.isKinematic = false;
                                                  rb.angularVelocity = new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f));

                                                  subLeaf.gameObject.CreateBoxCollider(subLeaf.GetComponent<MeshFilter>().mesh, 0.5f, 0.6f);
                                              }

                                              // trying sever parent leaf object and its all children objects, and reactivate their rigidbodies
                                              leaf.DetachChildren();

                                              // Destroying the head only here, after the last
                                              // leaf's tween, is why the count watcher skips
                                              // turning at zero.
                                              if (isLastLeaf)
                                              {
                                                  Destroy(lettuce.gameObject);
                                              }
                                          }
                                            );
                        }).AddTo(Disposer, viewComponent.Disposer, bowlPlate.Disposer);
                }

            }).AddTo(Disposer, bowlPlate.Disposer);

            // The result selector's value is unused; the empty Subscribe only starts the
            // CombineLatest chain.
            return true;
        }).Subscribe().AddTo(Disposer);
    }
}
