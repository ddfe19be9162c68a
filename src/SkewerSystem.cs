/*
 * Lets the player drop dragged inventory items onto a skewer, where they snap into line and can
 * only slide along its axis. Tool-change events switch off staging and drag/tap input on the oven
 * or barbecue camera while the skewer tool is chosen. Once a skewer and a camera entity exist, the
 * skewer's enabled state masks the input-anchor layer out of the camera's raycaster. Each
 * inventory drag is watched until one of the dragged object's children touches the skewer trigger
 * or is released. Each child is then rotated, placed, constrained and added to the shared Items
 * and ItemColliders lists. Update reads those lists to set IsFull and freeze or free every item.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;

using AlphaECS;
using AlphaECS.Unity;


using UniRx;
using UniRx.Triggers;

using DG.Tweening;

using Zenject;



public class SkewerSystem : SystemBehaviour {

    /// <summary>
    /// Entities holding a SkewerComponent; their trigger collider is the drop target for dragged
    /// items.
    /// </summary>
    IGroup SkewerEntities;
    /// <summary>
    /// Entities whose staging and drag/tap input are switched off while the skewer tool is in use.
    /// </summary>
    IGroup DragTapEntities;

    [Inject]
    public InventoryEntities InventoryEntities {
        get;
        set;
    }

    [Inject]
    public CameraEntities CameraEntities {
        get;
        set;
    }

    /// <summary>
    /// Set by Update once more than three items span the skewer's length; adding a new item resets
    /// it to false.
    /// </summary>
    public bool IsFull = false;
    /// <summary>
    /// Items and ItemColliders are filled in step at index 0, and each removal takes out the
    /// matching pair, so their counts stay equal.
    /// </summary>
    public List<Rigidbody> Items = new List<Rigidbody>();
    public List<BoxCollider> ItemColliders = new List<BoxCollider>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);

        SkewerEntities = CreateGroup(new Type[] {
            typeof(SkewerComponent),
        });

        DragTapEntities = CreateGroup(new Type[] {
            typeof(StageToggle),
            typeof(DragTapComponent),
            typeof(CameraTagComponent),
        });
    }

    public override void OnEnable() {
	    base.OnEnable();

        // Each added entity gets one event subscription, chosen by its camera tag; entities with
        // any other tag get none.
        DragTapEntities.OnAdd()
            .Subscribe((entity) => {
                var toggle = entity.GetComponent<StageToggle>();
                var dragTap = entity.GetComponent<DragTapComponent>();
                var tag = entity.GetComponent<CameraTagComponent>();
                
                if (tag.Tag == CameraTargetTag.Oven) {
                    base.EventSystem
                        .OnEvent<OvenToolChangedEvent>()
                        .Subscribe((e) => {
                            // When the Skewer tool is chosen, the toggle, tap and drag are all set
                            // false; any other tool sets all three true.
                            toggle.IsOn = !(e.Type == OvenToolType.Skewer);
                            dragTap.Tap = !(e.Type == OvenToolType.Skewer);
                            dragTap.Drag = !(e.Type == OvenToolType.Skewer);
                        })
                        .AddTo(base.Disposer)
                        .AddTo(toggle.Disposer);
                } else if (tag.Tag == CameraTargetTag.Barbecue) {
                    base.EventSystem
                        .OnEvent<BBQToolChangedEvent>()
                        .Subscribe((e) => {
                            toggle.IsOn = !(e.ToolType == BarbecueToolType.Skewer);
                            dragTap.Tap = !(e.ToolType == BarbecueToolType.Skewer);
                            dragTap.Drag = !(e.ToolType == BarbecueToolType.Skewer);
                        })
                        .AddTo(base.Disposer)
                        .AddTo(toggle.Disposer);
                }

            })
            .AddTo(Disposer);

        // CombineLatest runs the selector for each new skewer or camera entity, pairing it with
        // the latest entity on the other side; the selector's work is done through side effects,
        // and its result is discarded.
        Observable.CombineLatest(SkewerEntities.OnAdd(), CameraEntities.OnAdd(), (entity, cameraEntity) => {
            var skewerComponent = entity.GetComponent<SkewerComponent>();
            var trigger = skewerComponent.GetComponentInChildren<Collider>();
            var physicsRaycaster = cameraEntity.GetComponent<PhysicsRaycaster>();
            var camera = cameraEntity.GetComponent<Camera>();

            // When the skewer is disabled, the input-anchor bit goes back into the raycaster mask
            // and both item lists are emptied.
            skewerComponent.OnDisableAsObservable()
                .Subscribe(_ => {
                    physicsRaycaster.eventMask = physicsRaycaster.eventMask | 1 << LayerUtilities.InputAnchorLayer;
                    ItemColliders.Clear();
                    Items.Clear();
                })
                .AddTo(Disposer)
                .AddTo(skewerComponent.Disposer);

                skewerComponent.OnEnableAsObservable()
                    .Subscribe(_ => {
                        // This equals mask & ~bit and clears only the input-anchor layer; e.g.
                        // mask 0b1111 with the layer at 2 becomes 0b1011.
                        physicsRaycaster.eventMask = ~(~physicsRaycaster.eventMask | 1 << LayerUtilities.InputAnchorLayer);
                    })
                    .AddTo(Disposer)
                    .AddTo(skewerComponent.Disposer);

            // Every inventory entity gets its own drag watcher for each skewer and camera pairing.
            InventoryEntities
                .OnAdd()
                .Subscribe(inventoryEntity => {
                    var dragComponent = inventoryEntity.GetComponent<DragComponent>();
                    // Holds the pending move subscription. Clearing it from inside the move
                    // handler disposes that subscription and any earlier one for this inventory
                    // entity.
                    var disposer = new CompositeDisposable();

                    // Ignores repeats of the same target, and ignores drags that start while the
                    // skewer is inactive.
                    dragComponent
                        .Target
                        .DistinctUntilChanged()
                        .Where(t => t != null && skewerComponent.gameObject.activeSelf)
                        .Subscribe(dragTarget => {
                                IObservable<bool> move = null;

                                for (int i = 0; i < dragTarget.transform.childCount; i++) {
                                    var target = dragTarget.transform.GetChild(i);

                                    // Fires when the drag target turns null while Release is set,
                                    // meaning the item was dropped without touching the skewer.
                                    var localTriggerObserve = dragComponent
                                                .Target
                                                .DistinctUntilChanged()
                                                .TakeWhile(_ => target != null)
                                                .Where(t => t == null && dragComponent.Release )
                                                .Select(_ => true);

                                    // Checks each frame, while this child still exists under the
                                    // dragged object, whether the drag is currently over the
                                    // skewer's trigger collider.
                                    var triggerObserve = Observable.EveryUpdate()
                                        .TakeWhile(_ => target != null && dragTarget != null && target.IsChildOf(dragTarget.transform))
                                        .Where(_ => {
                                            return trigger != null && dragComponent.HitObject.Value == trigger.gameObject && !dragComponent.Release;
                                        })
                                        .Select(_ => true);

                                    var observe = localTriggerObserve.Merge(triggerObserve);

                                    // Merges the signals of every child into a single stream, so
                                    // any one child can start the snap.
                                    move = move != null ? move.Merge(observe) : observe;
                                }

                                // A dragged object with no children produces no stream, so nothing
                                // is placed.
                                if (move == null) {
                                    return;
                                }

                                move
                                    .Where(_ => dragTarget != null)
                                    .Subscribe(unused => {
                                        // Disposes this subscription and ends the drag. Later
                                        // emissions from the merged streams therefore cannot place
                                        // the same items a second time.
                                        disposer.Clear();
                                        dragComponent.Target.Value = null;

                                        for (int i = 0; i < dragTarget.transform.childCount; i++) {
                                            var target = dragTarget.transform.GetChild(i);
                                            var col = target.GetComponentInChildren<BoxCollider>();
                                            var rigid = target.GetComponentInChildren<Rigidbody>();

                                            // Converts the world-space bounding-box size back into
                                            // the collider's local axes, so the smallest and
                                            // largest local extents can pick a rotation.
                                            var size = col.transform.InverseTransformVector(col.bounds.size);
                                            var lossyScale = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                                            var lossyScaleAxies = new float[] { lossyScale.x, lossyScale.y, lossyScale.z };
                                            var min = lossyScaleAxies.Min();
                                            var max = lossyScaleAxies.Max();

                                            var euler = Vector3.zero;

                                            // The y axis is checked first, so ties favour it.
                                            // Extents (0.1,0.05,0.2) give z 90; (0.05,0.1,0.2)
                                            // give x 90; (0.3,0.1,0.05) give y 90; (0.2,0.3,0.05)
                                            // give no extra turn.
                                            if (min == lossyScale.y) {
                                                euler = new Vector3(0, 0, 90);
                                            } else {
                                                if (min == lossyScale.x) {
                                                    euler = new Vector3(90, 0, 0);
                                                } else {
                                                    if (max == lossyScale.x) {
                                                        euler = new Vector3(0, 90, 0);
                                                    }
                                                }
                                            }

                                            // Waits until the drag has ended and the child still
                                            // exists, then waits one more frame before placing it,
                                            // as long as the skewer stays active.
                                            Observable.EveryUpdate()
                                                .TakeWhile(_ => skewerComponent.gameObject.activeSelf)
                                                .Where(_ => dragComponent.Target.Value == null && target != null)
                                                .First()
                                                .DelayFrame(1)
                                                .Subscribe(_ => {
                                                    // The extra turn is added to the skewer's local
                                                    // euler angles.
                                                    target.rotation = Quaternion.Euler(skewerComponent.transform.localEulerAngles + euler);
                                                    
                                                    var dir = (target.position - skewerComponent.transform.position);

                                                    // Keeps only the part of the offset along the
                                                    // skewer's right axis, capped at 0.2; for example, a
                                                    // 0.3 offset lands 0.2 from the skewer's centre.
                                                    var projDir = Vector3.Project(dir, skewerComponent.transform.right);

                                                    var clampProjDir = Vector3.ClampMagnitude(projDir, 0.2f);

                                                    // Shifts by the pivot-to-centre offset, so the
                                                    // collider's centre, not the pivot, lands on the
                                                    // skewer line.
                                                    var tempDir = target.position - col.bounds.center;

                                                    target.position = skewerComponent.transform.position + clampProjDir + tempDir;
                                                })
                                                .AddTo(Disposer)
                                                .AddTo(skewerComponent.Disposer)
                                                .AddTo(dragComponent.Disposer);
                                                
                                                
                                    // A new item is put at the front of both lists, and every item
                                    // on the skewer is made movable again for Update to check.
                                    if(!Items.Contains(rigid)) {
                                        ItemColliders.Insert(0, col);
                                        Items.Insert(0, rigid);
                                        IsFull  = false;

                                        foreach(var item in Items) {
                                            item.isKinematic = false;
                                        }
                                    }

                                    // Removes the pair while it is still listed; once it has been
                                    // removed, the next disable ends the subscription.
                                    target.OnDisableAsObservable()
                                        .TakeWhile(_ => Items.Contains(rigid))
                                        .Subscribe(_ => {
                                            ItemColliders.Remove(col);
                                            Items.Remove(rigid);
                                        })
                                        .AddTo(Disposer)
                                        .AddTo(skewerComponent.Disposer)
                                        .AddTo(dragComponent.Disposer);

                                    // Turns pointer drags on a skewered item into velocity along
                                    // the skewer axis.
                                    target.OnDragAsObservable()
                                        .TakeWhile(_ => target != null && skewerComponent.gameObject.activeSelf)
                                        .Subscribe(eventData => {
                                            var z = Vector3.Distance(camera.transform.position, target.position);
                                            var preMousePos = camera.ScreenToWorldPoint(new Vector3(eventData.position.x - eventData.delta.x, eventData.position.y - eventData.delta.y, z));
                                            var curMousePos = camera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, z));
                                            var offsetMousePos = curMousePos - preMousePos;
                                            // Works out the world-space pointer movement at the
                                            // item's depth. It reads the x component only when the
                                            // skewer's right is exactly world right, and z
                                            // otherwise.
                                            var dragForce = skewerComponent.transform.right == Vector3.right? offsetMousePos.x : offsetMousePos.z;
                                            // Speed is movement divided by frame time, clamped to
                                            // ±5; a 0.02 move at 0.016 s gives 1.25, while 0.1
                                            // gives 6.25 and is clamped to 5.
                                            rigid.velocity = Mathf.Clamp((dragForce / Time.deltaTime), -5, 5) * skewerComponent.transform.right;
                                        })
                                        .AddTo(Disposer)
                                        .AddTo(skewerComponent.Disposer)
                                        .AddTo(dragComponent.Disposer);

                                    // High drag stops items soon after a push. With no gravity,
                                    // frozen rotation and frozen Y, they stay on the skewer.
                                    rigid.drag = 20;
                                        rigid.useGravity = false;
                                        rigid.freezeRotation = true;
                                        rigid.constraints |= RigidbodyConstraints.FreezePositionY;
                                        // Frees only the world axis the skewer lies along: if
                                        // right is ±X, Z is frozen, otherwise X is frozen.
                                        rigid.constraints |= Mathf.Abs(Vector3.Dot(skewerComponent.transform.right, Vector3.right)) != 1 ? RigidbodyConstraints.FreezePositionX : RigidbodyConstraints.FreezePositionZ;
                            }
                        })
                        .AddTo(skewerComponent.Disposer)
                        .AddTo(dragComponent.Disposer)
                        .AddTo(disposer);
                        })
                        .AddTo(Disposer)
                        .AddTo(skewerComponent.Disposer)
                        .AddTo(dragComponent.Disposer);

                })
                .AddTo(Disposer)
                .AddTo(skewerComponent.Disposer);

            return true;
        })
        .Subscribe()
        .AddTo(Disposer);
    }

    /// <summary>
    /// Decides each frame whether the skewer is full, then freezes or frees all items to match.
    /// </summary>
    void Update() {
        if (Items.Count > 3) {
            if(!IsFull) {
                // A fresh Bounds has zero size, so the first collider starts the box and every
                // later collider stretches it.
                Bounds bounds = new Bounds();
                foreach (var item in ItemColliders) {
                    if(bounds.size == Vector3.zero)
                        bounds = new Bounds(item.bounds.center, item.bounds.size); 
                    else
                        bounds.Encapsulate(item.bounds);
                }
        
                // Both the overall span and the summed widths must reach the limit; for example,
                // four items 0.1 wide sum to 0.4, which is at least 0.39.
                if(bounds.size.x >= 0.39f) {
                    var x = 0f;
                    foreach (var item in ItemColliders) {
                        x += item.bounds.size.x;
                    }
                    if(x >= 0.39f) {
                        IsFull = true;
                    }
                }

                if(bounds.size.z >= 0.4f) {
                    var z = 0f;
                    foreach (var item in ItemColliders) {
                        z += item.bounds.size.z;
                    }
                    if(z >= 0.4f) {
                        IsFull = true;
                    }
                }
            }
            
        } else {
            // Three or fewer items never count as full.
            IsFull = false;
        }

        // Only item 0 is compared, because every item is set together and adding an item makes
        // them all movable.
        if(Items.Count > 0 && (Items[0].isKinematic != IsFull)) {
            foreach(var item in Items) {
                item.isKinematic = IsFull;
            }
        }
    }
}
