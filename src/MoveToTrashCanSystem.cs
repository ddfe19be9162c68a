/*
 * Moves a dragged ingredient into the trash can, absorbs it with a pooled smoke effect and
 * announces its removal. Pool holds smoke instances per prefab: a recipe start warms it up or
 * deactivates its members, and an idle cleaning camera destroys it. Once a trash can, a
 * move-to-trash-can entity and a camera entity have all been added, the camera state opens or
 * closes the can. The open flag drives the animator, walls and drag subscriptions, and a drop
 * tweens the hovered object's first child to the input anchor. Each addition to the absorb items
 * plays smoke and publishes destroy and trash events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Event published once per absorb addition, carrying the transforms of every item the absorb
/// component holds at that moment.
/// </summary>
public class AddToTrashBin
{
    public Transform[] Ingredients;
    
    public AddToTrashBin(params Transform[] ingredients)
    {
        Ingredients = ingredients;
    }
}

public class MoveToTrashCanSystem : SystemBehaviour
{
    /// <summary>
    /// Seconds waited after a camera state change with the trash bin as target before the can is
    /// set open.
    /// </summary>
    private const float DelayTime = 0.4f;
    /// <summary>
    /// Number of smoke instances created when a recipe starts and the pool has no entry for the
    /// prefab.
    /// </summary>
    private const int WarmUpCount = 3;
    
    public GameObject SmokePrefab;
    public Transform InitTransform;

    IGroup TrashCanEntities;
    IGroup MoveToTrashCanEntities;

    /// <summary>
    /// Inactive smoke instances per prefab; an instance is taken out while it plays and added back
    /// when it stops.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    private CompositeDisposable TrashDisposer = new CompositeDisposable();

    private List<GameObject> SelectedSmokeParticles = new List<GameObject>();
    private List<GameObject> RemoveSmokeParticles = new List<GameObject>();

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    [Inject]
    public InventoryEntities InventoryEntities { get; set; }
    
    [Inject]
    public CameraEntities CameraEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        TrashCanEntities = CreateGroup(typeof(TrashCanComponent));
        MoveToTrashCanEntities = CreateGroup(typeof(MoveToTrashCanComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        
        // When the camera target is cleaning and the camera is idle, all pooled lists are handed
        // to the destroy coroutine with no delay and the pool is emptied, so the next recipe start
        // warms it up again.
        StreamSystem.CameraStream.Subscribe(cc =>
        {
            if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle)
                return;
            
            TrashDisposer.Clear();

            StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0f));
            Pool.Clear();
        }).AddTo(Disposer);
        
        StreamSystem.RecipeStartedAndFaded
            .Where(e => e != null)
            .Subscribe(e =>
            {
                var recipe = e.GetComponent<RecipeTagComponent>();
                
                TrashDisposer.Clear();

                if (SmokePrefab != null)
                {
                    // Without an entry, the pool is filled with WarmUpCount inactive instances
                    // parented to this object; with one, the existing instances are only
                    // deactivated, skipping those already destroyed.
                    if (!Pool.ContainsKey(SmokePrefab))
                    {
                        var gameObjects = Pool.ContainsKey(SmokePrefab) ? Pool[SmokePrefab] : new List<GameObject>();

                        for (var i = 0; i < WarmUpCount; i++)
                        {
                            var go = PrefabFactory.Instantiate(SmokePrefab, transform);
                            go.SetActive(false);
                            gameObjects.Add(go);
                        }

                        Pool.Add(SmokePrefab, gameObjects);
                    }
                    else
                    {
                        foreach (var gameObject in Pool[SmokePrefab])
                        {
                            if (gameObject != null)
                                gameObject.SetActive(false);
                        }
                    }
                }
            }).AddTo(Disposer);
        
        // The selector runs for each new combination once all three groups have added an entity;
        // it sets up the per-trash-can subscriptions, and its true result is discarded.
        TrashCanEntities
            .OnAdd()
            .CombineLatest(MoveToTrashCanEntities.OnAdd(), CameraEntities.OnAdd(), (trashCanEntity,moveToTrashCanEntity,nestedCameraEntity) =>
            {
                var trashCanComponent = trashCanEntity.GetComponent<TrashCanComponent>();
                var moveToTransCanComponent = moveToTrashCanEntity.GetComponent<MoveToTrashCanComponent>();
                var animator = trashCanComponent.gameObject.GetComponent<Animator>();
                var absorb = trashCanComponent.gameObject.GetComponentInChildren<AbsorbComponent>();
                var cameraComponent = nestedCameraEntity.GetComponent<CameraComponent>();
                // Tweens in flight keyed by the moving object, so a repeated drop or an absorption
                // can kill a tween before it finishes.
                var targets = new Dictionary<GameObject, Tweener>();

                // The child chosen by the last hover over the drop zone, shared by all drag
                // subscriptions and cleared once a drop uses it.
                Transform target = null;
                
                trashCanComponent.isOpen.DistinctUntilChanged().Subscribe(b =>
                {
                    animator.SetBool(AnimatorParameters.IsOpen, b);
                    
                    if (b)
                    {
                        foreach (var dragComponent in InventoryEntities.Entities.Select(e =>
                            e.GetComponent<DragComponent>()))
                        {
                            // Only the first child of the dragged object is taken. Hovering
                            // anything else clears it, while a null hit or a null drag target
                            // leaves it unchanged.
                            dragComponent.HitObject.DistinctUntilChanged()
                                .TakeWhile(a => trashCanComponent.IsOpen)
                                .Subscribe(hit =>
                                {
                                    if (dragComponent.Target.Value != null && hit != null)
                                    {
                                        if (hit == moveToTransCanComponent.gameObject)
                                        {
                                            target = dragComponent.Target.Value.transform.childCount > 0
                                                ? dragComponent.Target.Value.transform.GetChild(0)
                                                : null;
                                        }
                                        else
                                        {
                                            target = null;
                                        }
                                    }
                                }).AddTo(Disposer).AddTo(moveToTransCanComponent.Disposer).AddTo(trashCanComponent.Disposer)
                                .AddTo(dragComponent.Disposer);
                            
                            // A drop is the drag target becoming null while a child is held. Any
                            // earlier tween on that object is killed before the new one is stored,
                            // keeping one entry per object.
                            dragComponent.Target.DistinctUntilChanged()
                                .TakeWhile(a => trashCanComponent.IsOpen)
                                .Where(go => go == null && target != null)
                                .Subscribe(g =>
                                {
                                    if (targets.ContainsKey(target.gameObject))
                                    {
                                        targets[target.gameObject].Kill();
                                        targets.Remove(target.gameObject);
                                    }
                                    
                                    targets.Add(target.gameObject,
                                        target.DOMove(moveToTransCanComponent.InputAnchor.position,
                                                moveToTransCanComponent.Duration)
                                            .SetEase(Ease.OutQuad));

                                    target = null;
                                }).AddTo(Disposer).AddTo(moveToTransCanComponent.Disposer).AddTo(trashCanComponent.Disposer)
                                .AddTo(dragComponent.Disposer);
                        }
                    }
                }).AddTo(Disposer).AddTo(moveToTransCanComponent.Disposer)
                    .AddTo(trashCanComponent.Disposer);

                absorb.Items.ObserveAdd().Subscribe(unused =>
                {
                    ParticleSystem particle = null;
                    // TryGetValue points SelectedSmokeParticles at the pooled list itself. Entries
                    // before the first usable particle are dropped: for example, a pool of
                    // [destroyed, A, B] loses the destroyed entry and plays A. That leaves [B]
                    // until A stops and is added back, giving [B, A].
                    if (SmokePrefab != null && Pool.TryGetValue(SmokePrefab, out SelectedSmokeParticles))
                    {
                        foreach (var go in SelectedSmokeParticles)
                        {
                            if (go != null)
                            {
                                particle = go.GetComponent<ParticleSystem>();
                                if (particle != null) break;
                            }

                            RemoveSmokeParticles.Add(go);
                        }

                        foreach (var RemoveSmokeParticle in RemoveSmokeParticles)
                        {
                            SelectedSmokeParticles.Remove(RemoveSmokeParticle);
                        }

                        RemoveSmokeParticles.Clear();

                        if (particle != null)
                        {
                            particle.gameObject.SetActive(true);
                            SelectedSmokeParticles.Remove(particle.gameObject);
                            Pool[SmokePrefab] = SelectedSmokeParticles;
                            particle.transform.SetParent(InitTransform);
                            particle.transform.localPosition = Vector3.zero;
                            particle.Play();

                            // Polls isPlaying every frame and fires once when it turns false,
                            // deactivating the instance and returning it to the pool.
                            particle.ObserveEveryValueChanged(p => p.isPlaying).Where(b => !b).FirstOrDefault()
                                .Subscribe(_ =>
                                {
                                    particle.gameObject.SetActive(false);
                                    Pool[SmokePrefab].Add(particle.gameObject);
                                })
                                .AddTo(Disposer);
                        }
                    }
                    
                    // Every item now held is processed, not only the one just added: its tween, if
                    // any, is killed and a destroy event is published.
                    foreach (var item in absorb.Items)
                    {
                        if (targets.ContainsKey(item))
                        {
                            targets[item].Kill();
                            targets.Remove(item);
                        }
                        
                        EventSystem.Publish(new DestroyIngredientEvent(item));
                    }

                    EventSystem.Publish(new AddToTrashBin(absorb.Items.Select(item => item.gameObject.transform).ToArray()));
                }).AddTo(Disposer).AddTo(absorb.Disposer);

                // Walls are active exactly while the can is open.
                trashCanComponent.isOpen.DistinctUntilChanged()
                    .Subscribe(b =>
                    {
                        foreach (var wall in trashCanComponent.Walls)
                        {
                            wall.SetActive(b);
                        }
                    }).AddTo(Disposer);

                cameraComponent.State
                   .DistinctUntilChanged()
                   .Subscribe(state =>
                   {
                       // A transition toward any target other than the trash bin closes an open
                       // can.
                       if (state == CameraState.Transitioning &&
                           cameraComponent.CameraTarget.Value.Type != CameraTargetTag.TrashBin &&
                           trashCanComponent.IsOpen)
                       {
                           trashCanComponent.IsOpen = false;
                       }

                       // On each state change with the trash bin as target, the drop zone is shown
                       // and the can opens after DelayTime; for any other target, the drop zone is
                       // hidden.
                       if (cameraComponent.CameraTarget.Value.Type == CameraTargetTag.TrashBin)
                       {
                           moveToTransCanComponent.gameObject.SetActive(true);
                           
                           Observable.Timer(TimeSpan.FromSeconds(DelayTime)).Subscribe(_ =>
                           {
                               trashCanComponent.IsOpen = true;
                           }).AddTo(Disposer);
                       }
                       else
                       {
                           moveToTransCanComponent.gameObject.SetActive(false);
                       }
                   }).AddTo(Disposer).AddTo(cameraComponent.Disposer)
                   .AddTo(absorb.Disposer).AddTo(trashCanComponent.Disposer).AddTo(moveToTransCanComponent.Disposer)
                   .AddTo(cameraComponent.Disposer);

                return true;
            }).Subscribe().AddTo(Disposer);
    }
}
