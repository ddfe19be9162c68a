/*
 * Tracks which physical objects sit in the absorbing area of each stage entity, and moves, scales,
 * settles and marks them with particles. Initialize builds a group of entities that have both
 * AbsorbComponent and StageToggle. For each entity added to that group, OnEnable wires trigger and
 * event streams that feed three collections: Items (objects held now), AllItems (objects known to
 * the area) and, for entities with a ContainerComponent, OutsideItems. The add and remove
 * notifications of Items do the reparenting, scaling, velocity suppression and cleanup, so every
 * path that changes Items runs them. IsInContainer tests a collider against the container's
 * profile curves when a CheckInContainerEvent arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class AbsorbSystem : SystemBehaviour {
    
    /// <summary>
    /// Zenject injects this; OnEnable reads its RecipeStartedAndFaded stream, so injection must be
    /// done before the behaviour is enabled.
    /// </summary>
    [Inject] StreamSystem StreamSystem { get; set; }

    IGroup absorbEntities;
    /// <summary>
    /// Holds inactive particle instances keyed by particle prefab, so areas that use the same
    /// prefab share instances. A prefab gets its entry the first time one of its instances is
    /// returned.
    /// </summary>
    private ReactiveDictionary<GameObject, ReactiveCollection<GameObject>> ParticlePool = new ReactiveDictionary<GameObject, ReactiveCollection<GameObject>>();
    
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // The ContainerComponent is not required to join the group; it is looked up on the
        // AbsorbComponent later and may be missing.
        absorbEntities = CreateGroup(typeof(AbsorbComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // A non-null recipe start or a finished dish clears everything parented under this system.
        // Items removed from an area and particle instances are both parented here.
        Observable.Merge(
            StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Select(_ => true),
            EventSystem.OnEvent<FinishedEatingDishEvent>().Select(_ => true))
            .Subscribe(_ =>
            {
                // The children are gathered into a list first, so the set handed to the destroy
                // coroutine is fixed before it runs.
                List<GameObject> children = new List<GameObject>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    children.Add(transform.GetChild(i).gameObject);
                }
                StartCoroutine(DestroyUtilities.Destroy(children, 0f));
            }).AddTo(Disposer);

        absorbEntities.OnAdd().Subscribe(entity =>
        {
            var absorb = entity.GetComponent<AbsorbComponent>();
            var toggle = entity.GetComponent<StageToggle>();
            var view = entity.GetComponent<ViewComponent>();

            // Without a container, only the trigger-based tracking below applies, and OutsideItems
            // is never filled.
            var container = absorb.GetComponent<ContainerComponent>();
            if (container != null)
            {
                // AnimationCurve keys are ordered by time, so Min and Max are the lowest and
                // highest heights the profile covers. For example, keys at 0 and 0.4 accept
                // heights from 0 to 0.4 above the plane. Shape must have at least one key.
                container.Min = container.Shape.keys[0].time;
                container.Max = container.Shape.keys[container.Shape.length - 1].time;
                // ObserveEveryValueChanged polls once per frame, so the cached plane follows the
                // origin with at most one frame of delay.
                container.Origin.ObserveEveryValueChanged(x => x.position)
                    .Merge(container.Origin.ObserveEveryValueChanged(x => x.eulerAngles))
                    .Merge(toggle.ObserveEveryValueChanged(t => t.IsOn).Select(_ => container.Origin.position))
                    .Where(_ => toggle.IsOn)
                    .Subscribe(x =>
                {
                    // The plane is rebuilt when the stage turns on, or when the origin moves or
                    // rotates while the stage is on, so IsInContainer can use a cached plane.
                    container.Plane = new Plane(container.Origin.up, container.Origin.position);
                }).AddTo(Disposer).AddTo(view.Disposer);

                // Pieces of newly reported outside food are only registered in AllItems. Whether
                // they count as inside is decided later by CheckInContainerEvent.
                EventSystem.OnEvent<OutsideFoodComponentAdd>()
                    .Where(_ => toggle.IsOn)
                    .Subscribe(evt =>
                {
                    var outsideFood = evt.OutsideFoodComponent;

                    foreach (var part in outsideFood.Pieces)
                    {
                        if (part != null && part.HasComponent<ViewComponent>())
                        {
                            TryToAdd(part, absorb);
                        }
                    }
                });

                // Reclassifies every known item on request. It also requires the toggle's object
                // to be active in the hierarchy. Items without a collider in their hierarchy keep
                // their current lists.
                EventSystem.OnEvent<CheckInContainerEvent>()
                    .Where(_ => toggle.IsOn && toggle.gameObject.activeInHierarchy)
                    .Do(_ =>
                    {
                        foreach (var item in absorb.AllItems)
                        {
                            if (item == null)
                            {
                                continue;
                            }
                                
                            var collider = item.GetComponentInChildren<Collider>();
                            if (collider == null)
                            {
                                continue;
                            }
                            
                            // Each checked item ends up in exactly one of Items and OutsideItems.
                            // Adding an item to Items here runs the Items add handlers, so a piece
                            // found inside is parented under Container and scaled.
                            if (!IsInContainer(container, collider))
                            {
                                if (!absorb.OutsideItems.Contains(item))
                                {
                                    absorb.OutsideItems.Add(item);
                                }

                                if (absorb.Items.Contains(item))
                                {
                                    absorb.Items.Remove(item);
                                }
                            }
                            else
                            {
                                if (!absorb.Items.Contains(item))
                                {
                                    absorb.Items.Add(item);
                                }

                                if (absorb.OutsideItems.Contains(item))
                                {
                                    absorb.OutsideItems.Remove(item);
                                }
                            }
                        }
                    })
                    .Subscribe()
                    .AddTo(Disposer).AddTo(absorb.Disposer);

                // Undo, inventory add and inventory undo all go through TryToRemove, which only
                // drops the object from AllItems. Items and OutsideItems are left unchanged.
                EventSystem.OnEvent<UndoIngredientEvent>()
                    .Where(e => toggle.IsOn && e.Entity != null)
                    .Subscribe(e =>
                    {
                        // REMOVE from AbsorbComponent
                        if (e.Entity.HasComponent<ViewComponent>())
                        {
                            TryToRemove(e.Entity, absorb);
                        }
                    }).AddTo(Disposer).AddTo(absorb.Disposer);

                EventSystem.OnEvent<AddToInventoryEvent>()
                    .Where(e => toggle.IsOn && e.Entities != null && e.Entities.Length != 0)
                    .Subscribe(e =>
                    {
                        foreach (var addedEntity in e.Entities)
                        {
                            if (addedEntity == null)
                            {
                                continue;
                            }

                            if (!addedEntity.HasComponent<ViewComponent>())
                            {
                                continue;
                            }

                            TryToRemove(addedEntity, absorb);
                        }
                    }).AddTo(Disposer).AddTo(absorb.Disposer);

                EventSystem.OnEvent<UndoInventoryEvent>()
                    .Where(e => toggle.IsOn && e.inventoryComponent != null)
                    .Subscribe(e =>
                    {
                        var inventoryComponent = e.inventoryComponent;
                        // When nothing is stored in the inventory container, no piece is removed.
                        if (inventoryComponent.ItemContainer.Value != null)
                        {
                            foreach (var piece in inventoryComponent.ItemContainer.Value.Pieces)
                            {
                                if (piece == null)
                                {
                                    continue;
                                }
                                if (!piece.HasComponent<ViewComponent>())
                                {
                                    continue;
                                }
                                TryToRemove(piece, absorb);
                            }
                        }
                    }).AddTo(Disposer).AddTo(absorb.Disposer);
            }

            // Each object entering Items is parented under Container. If it is not on the base
            // food layer and has a TransformDataComponent, it is scaled from its stored scale. For
            // example, a stored scale of (2,2,2) with Scale 0.5 gives (1,1,1).
            absorb.Items.ObserveAdd()
                .Subscribe(evt =>
                {
                    var go = evt.Value;
                    go.transform.SetParent(absorb.Container.Value);

                    var data = go.GetComponent<TransformDataComponent>();
                    if (go.layer != LayerUtilities.FoodLayerBase && data != null)
                    {
                        go.transform.localScale = data.LocalScale * absorb.Scale.Value;
                    }

                    // If a held object is destroyed, it is dropped from Items unless the
                    // application is quitting. TakeWhile ends this watch once the object has
                    // already left Items.
                    go.OnDestroyAsObservable()
                        .TakeWhile(_ => absorb.Items.Contains(go))
                        .Subscribe(_ =>
                        {
                            if (EcsApplication.IsQuitting)
                            {
                                return;
                            }
                            
                            absorb.Items.Remove(go);
                        }).AddTo(Disposer).AddTo(absorb.Disposer);

                    // Checks each frame whether the object is still under Container. The first
                    // value is true because SetParent ran just above, so only a later reparenting
                    // removes the object.
                    go.transform.ObserveEveryValueChanged(x => x.IsChildOf(absorb.Container.Value))
                        .TakeWhile(_ => absorb.Items.Contains(go))
                        .Where(b => !b)
                        .Subscribe(_ =>
                        {
                            if (absorb.Items.Contains(go))
                            {
                                absorb.Items.Remove(go);
                            }
                        }).AddTo(Disposer).AddTo(absorb.Disposer);
                })
                .AddTo(Disposer).AddTo(absorb.Disposer);

            // Removed objects go back under this system's transform, which is why the recipe and
            // dish events destroy them.
            absorb.Items.ObserveRemove()
                .Subscribe(evt =>
                {
                    var go = evt.Value;
                    go.transform.SetParent(transform);
                })
                .AddTo(Disposer).AddTo(absorb.Disposer);

            // Objects leave Items when their collider exits the area or when retrieval of them
            // starts. The filter requires an enabled collider with a rigidbody, with both the
            // collider's layer and the rigidbody's layer in layerMask.
            absorb.InteractionArea.Value.OnTriggerExitAsObservable()
            .Merge(EventSystem.OnEvent<ObjectRetrievalStarted>().Select(e => e.Collider))
            .Where(col =>
            {
                return absorb.Container.Value != null && 
                col.enabled && 
                absorb.layerMask.Contains(col.gameObject.layer) && 
                col.attachedRigidbody != null && 
                absorb.layerMask.Contains(col.attachedRigidbody.gameObject.layer);
            })
            .Where(_ => toggle.IsOn)
            .Subscribe(collider =>
                {
                    // The item is the rigidbody's object, not the collider's, so an object with
                    // several colliders maps to one entry.
                    var go = collider.attachedRigidbody.gameObject;
                    if (absorb.Items.Contains(go))
                    {
                        absorb.Items.Remove(go);
                    }
                })
                .AddTo(Disposer).AddTo(absorb.Disposer);

            // Carries re-entries. SetValueAndForceNotify emits even when the same collider is set
            // twice in a row.
            var OnColliderEnter = new ReactiveProperty<Collider>();
            EventSystem.OnEvent<ObjectRetrievalCompleted>()
            .Select(e => e.Collider)
            .Subscribe(col => 
            {
                // When retrieval completes, the object may already be inside the area, where no
                // new trigger-enter occurs. Trigger-stay events are batched for one frame, and
                // FirstOrDefault takes only that first batch. If the retrieved collider is in it,
                // the collider is fed to the enter path.
                absorb.InteractionArea.Value.OnTriggerStayAsObservable()
                    .BatchFrame(1, FrameCountType.Update)
                    .FirstOrDefault()
                    .Where(list => col != null && list != null && list.Contains(col))
                    .Subscribe(_ => {
                        OnColliderEnter.SetValueAndForceNotify(col);
                    })
                .AddTo(Disposer).AddTo(absorb.Disposer);

            }).AddTo(Disposer).AddTo(absorb.Disposer);


            // Raw trigger-enters count only while the area object is active in the hierarchy.
            // Objects are added to both Items and AllItems without duplicates, so the container
            // check can later classify them.
            absorb.InteractionArea.Value.OnTriggerEnterAsObservable().Where(_ => absorb.InteractionArea.Value.gameObject.activeInHierarchy)
            .Merge(OnColliderEnter.Where(col => col != null))
            .Where(col =>
            {
                return absorb.Container.Value != null && 
                col.enabled && 
                absorb.layerMask.Contains(col.gameObject.layer) && 
                col.attachedRigidbody != null && 
                absorb.layerMask.Contains(col.attachedRigidbody.gameObject.layer);
            })
            .Where(col => col != null && toggle.IsOn)
            .Subscribe(col =>
                {
                    var go = col.attachedRigidbody.gameObject;
                    if (!absorb.Items.Contains(go))
                    {
                        absorb.Items.Add(go);
                    }
                    if (!absorb.AllItems.Contains(go))
                    {
                        absorb.AllItems.Add(go);
                    }

                    if (absorb.Particles != null)
                    {
                        GameObject particle = null;
                        // Reuses the first pooled instance for this prefab; otherwise a new one is
                        // instantiated under this system.
                        if (ParticlePool.ContainsKey(absorb.Particles) && ParticlePool[absorb.Particles].Count > 0)
                        {
                            particle = ParticlePool[absorb.Particles].FirstOrDefault();
                            ParticlePool[absorb.Particles].Remove(particle);
                        }

                        if (particle == null)
                        {
                            particle = UnityEngine.Object.Instantiate(absorb.Particles);
                            particle.transform.SetParent(transform);
                        }
                        particle.transform.position = go.transform.position;
                        particle.SetActive(true);
                        // After 2 seconds, the instance is returned to the prefab's pool and
                        // deactivated, creating the pool entry on the first return.
                        Observable.Timer(TimeSpan.FromSeconds(2))
                        .Subscribe(_ =>
                        {
                            if (ParticlePool.ContainsKey(absorb.Particles))
                            {
                                ParticlePool[absorb.Particles].Add(particle);
                            }
                            else
                            {
                                var newPool = new ReactiveCollection<UnityEngine.GameObject>();
                                newPool.Add(particle);
                                ParticlePool.Add(absorb.Particles, newPool);
                            }
                            particle.SetActive(false);
                        }).AddTo(Disposer).AddTo(absorb.Disposer);
                    }
                })
                .AddTo(Disposer).AddTo(absorb.Disposer);

            // While suppression is on, each added object with a rigidbody gets a velocity watch
            // that settles it once it slows down.
            absorb.Items.ObserveAdd()
                .Where(_ => absorb.Container.Value != null && absorb.SuppressIngredients)
                .Subscribe(e =>
            {
                var go = e.Value;
                var rigidbody = go.GetComponent<Rigidbody>();
                if (rigidbody == null)
                {
                    return;
                }

                // Velocity is polled every frame, but only changed values are emitted, and frames
                // where the body is kinematic are dropped. The watch ends when the object leaves
                // Items or suppression is turned off.
                rigidbody.ObserveEveryValueChanged(r => r.velocity)
                    .TakeWhile(_ => absorb.SuppressIngredients && go != null && absorb.Items.Contains(go))
                    .TakeWhile(_ => rigidbody != null)
                    .Where(_ => !rigidbody.isKinematic)
                    .Buffer(TimeSpan.FromSeconds(absorb.SuppressDelay))
                    .Where(l => l.Count > 0 && rigidbody != null)
                    .Subscribe(velocityList =>
                    {
                        var averageVelocity = new Vector3(
                            velocityList.Average(v => v.x),
                            velocityList.Average(v => v.y),
                            velocityList.Average(v => v.z));

                        // For example, samples (0.1,0,0) and (0.3,0,0) average to (0.2,0,0), with
                        // magnitude 0.2. With SuppressThreshold 0.25, the body is stopped and made
                        // kinematic, and its later samples are then filtered out.
                        if (averageVelocity.magnitude < absorb.SuppressThreshold)
                        {
                            rigidbody.velocity = Vector3.zero;
                            rigidbody.angularVelocity = Vector3.zero;
                            rigidbody.isKinematic = true;
                        }
                    })
                    .AddTo(Disposer).AddTo(absorb.Disposer);
            })
            .AddTo(Disposer).AddTo(absorb.Disposer);

            // When suppression is on, a removed object has its linear and angular velocity set to
            // zero.
            absorb.Items.ObserveRemove()
                .Where(_ => absorb.Container.Value != null && absorb.SuppressIngredients)
                .Subscribe(e =>
            {
                var go = e.Value;
                var rigidbody = go.GetComponent<Rigidbody>();
                if (rigidbody == null)
                {
                    return;
                }

                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;

            })
            .AddTo(Disposer).AddTo(absorb.Disposer);

            // Disabling the area forgets all held objects. OutsideItems and AllItems are cleared
            // only for entities with a container.
            absorb.InteractionArea.Value.OnDisableAsObservable()
                .Subscribe(_ =>
                {
                    absorb.Items.Clear();
                    if (container != null)
                    {
                        absorb.OutsideItems.Clear();
                        absorb.AllItems.Clear();
                    }
                })
                .AddTo(Disposer).AddTo(absorb.Disposer);
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Uses the signed height of the collider's bounds centre above the cached plane, which lies
    /// along Origin.up. Heights outside Min to Max are rejected before the cross-section is
    /// checked.
    /// </summary>
    bool IsInContainer(ContainerComponent container, Collider collider)
    {
        Vector3 worldPoint;
        var bounds = collider.bounds;
        worldPoint = bounds.center;
        var point = container.Plane.GetDistanceToPoint(worldPoint);
        var clampedPoint = Mathf.Clamp(point, container.Min, container.Max);
        if (point < container.Min || point > container.Max)
        {
            return false;
        }

        // Without ShapeX, the cross-section is round: Shape gives the allowed radius at that
        // height, compared with the world XZ distance to Origin. For example, a radius of 0.3
        // admits a centre 0.25 away but not one 0.35 away.
        if (container.ShapeX == null || container.ShapeX.length == 0)
        {
            var maxDistance = container.Shape.Evaluate(clampedPoint);
            var distance = Vector2.Distance(new Vector2(worldPoint.x, worldPoint.z), new Vector2(container.Origin.position.x, container.Origin.position.z));

            if (distance > maxDistance)
            {
                return false;
            }
        }
        else
        {
            // With ShapeX, the point in Origin's local space is checked against two half-widths:
            // |x| against ShapeX and |z| against Shape, giving a rectangular cross-section at each
            // height.
            var maxDistanceZ = container.Shape.Evaluate(clampedPoint);
            var maxDistanceX = container.ShapeX.Evaluate(clampedPoint);
            var containerSpacePoint = container.Origin.InverseTransformPoint(worldPoint);
            if (Mathf.Abs(containerSpacePoint.x) > maxDistanceX || Mathf.Abs(containerSpacePoint.z) > maxDistanceZ)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Treats the first of the view's transforms as the entity's object. With no transforms or a
    /// null first transform, nothing changes. Only AllItems is modified.
    /// </summary>
    private void TryToRemove(IEntity entity, AbsorbComponent absorb)
    {
        var viewComponent = entity.GetComponent<ViewComponent>();
        if (viewComponent.Transforms.Count == 0)
        {
            return;
        }

        var transform = viewComponent.Transforms[0];
        if (transform == null)
        {
            return;
        }

        if (absorb.AllItems.Contains(transform.gameObject))
        {
            absorb.AllItems.Remove(transform.gameObject);
        }

        return;
    }

    /// <summary>
    /// Adds the object of the view's first transform to AllItems without duplicates, skipping views
    /// with no transforms or a null first transform.
    /// </summary>
    private void TryToAdd(IEntity entity, AbsorbComponent absorb)
    {
        var viewComponent = entity.GetComponent<ViewComponent>();
        if (viewComponent.Transforms.Count == 0)
        {
            return;
        }

        var transform = viewComponent.Transforms[0];
        if (transform == null)
        {
            return;
        }

        if (!absorb.AllItems.Contains(transform.gameObject))
        {
            absorb.AllItems.Add(transform.gameObject);
        }
    }
}
