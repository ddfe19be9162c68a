/*
 * Manages pooled, pourable item copies for dragging and pouring. When a recipe starts, each newly
 * added pour entity that matches the recipe gets hidden, pre-built copies of its item prefab
 * parked under this object. Each new pour entity is paired with the latest camera entity, and the
 * pairing wires reactive handlers. Starting a drag takes a live copy from the pool, orients and
 * places it, and runs a per-frame loop that tilts and swings it while drag.Release is true; ending
 * the drag eases it back, and clearing the target returns the copy to the pool. Reaching the
 * cleaning camera view or restarting the recipe destroys every pooled copy and active child, then
 * empties the pool.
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
using Zenject;

public class PourSystem: SystemBehaviour
{
    [Inject]
    private StreamSystem StreamSystem { set; get; }

    private IGroup PourEntities;
    private IGroup CameraEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // Pour entities need both a drag and a pour component; camera entities also need Unity's
        // Camera, which is read when turning an item toward the view.
        this.PourEntities = CreateGroup
        (
            typeof(DragComponent), 
            typeof(PourComponent)
        );
        this.CameraEntities = CreateGroup
        (
            typeof(CameraComponent), 
            typeof(Camera)
        );
    }
    
    /// <summary>
    /// Maps each item prefab to its pooled wrapper objects; each wrapper holds the item instance as
    /// its first child and a pour-point transform as its second, is removed from the list when
    /// taken for a drag and is added back when the drag target clears.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// Holds the per-recipe entity subscription, so a new recipe start or a reset can drop the
    /// previous recipe's filter before anything subscribes again.
    /// </summary>
    private CompositeDisposable ItemDisposer = new CompositeDisposable();
    
    /// <summary>
    /// Number of wrappers built per prefab the first time it is seen; the last one built also
    /// becomes the pour component's current item.
    /// </summary>
    private const int WarmUpCount = 1;
    private const string PourPoint = "PourPoint";
    
    /// <summary>
    /// Scratch reference reused when a drag starts; TryGetValue points it at the pool's own list,
    /// so removals through it change the pool entry directly.
    /// </summary>
    private List<GameObject> SelectedItems = new List<GameObject>();

    /// <summary>
    /// Buffer for destroyed pool entries found during one lookup, emptied right after they are
    /// pruned.
    /// </summary>
    private List<GameObject> RemoveItems = new List<GameObject>();
    
    /// <summary>
    /// Seconds used to tilt the item's Center into or out of its pouring rotation.
    /// </summary>
    private const float RotateDuration = 0.4f;
    
    public override void OnEnable()
    {
        base.OnEnable();
        // Reset path: an idle camera on the cleaning target yields false and a non-null recipe
        // restart yields true, and that flag picks deferred or immediate destruction.
        this.StreamSystem.CameraStream
            .Where
            (
                cc => cc.CameraTarget.Value.Type == CameraTargetTag.Cleaning
                      &&
                      cc.State.Value == CameraState.Idle
            )
            .Select(_ => false)
            .Merge
            (
                StreamSystem
                    .RecipeRestartedAndFaded
                    .Where(e => e != null)
                    .Select(_ => true)
            )
            .Subscribe
            (
                immediately =>
                {
                    // The per-recipe subscription is dropped first, so no new wrappers are built
                    // for the old recipe while the pool is torn down.
                    ItemDisposer.Clear();
                    // Only active children are collected here; inactive children are pooled
                    // wrappers, which are reached through the pool's lists instead.
                    var tempChildren = new List<GameObject>();
                    for (var i = 0; i < this.transform.childCount; i++)
                    {
                        var child = transform.GetChild(i).gameObject;
                        if (child.activeSelf)
                        {
                            tempChildren.Add(child);
                        }
                    }
                    // The camera route hands destruction to DestroyUtilities coroutines, while a
                    // recipe restart calls GameObject.Destroy on each object directly.
                    if (!immediately)
                    {
                        StartCoroutine(DestroyUtilities.Destroy(this.Pool.Values.ToList(), 0));
                        StartCoroutine(DestroyUtilities.Destroy(tempChildren, 0));
                    }
                    else
                    {
                        foreach (var items in this.Pool.Values.ToList())
                        {
                            foreach (var item in items)
                            {
                                GameObject.Destroy(item);
                            }
                        }
                        foreach (var child in tempChildren)
                        {
                            GameObject.Destroy(child);
                        }
                        
                    }
                    // With the pool emptied, the next recipe start rebuilds wrappers for every
                    // prefab it meets.
                    this.Pool.Clear();
                })
            .AddTo(this.Disposer);
            this.StreamSystem
                .RecipeStartedAndFaded
                .Where(e => e != null)
                .Subscribe(e =>
                {
                    // Captured so the filter below can compare each added entity's recipe name
                    // with this recipe; entities with no recipe tag always pass.
                    var recipeTag = e.GetComponent<RecipeTagComponent>();
                    // Disposing the previous recipe's subscription leaves only the current
                    // recipe's filter active.
                    ItemDisposer.Clear();
                    //依據配方建立工具。
                    this.PourEntities
                        .OnAdd()
                        .Where
                        (
                            entity => !entity.HasComponent<RecipeTagComponent>() || 
                                      (
                                          entity.HasComponent<RecipeTagComponent>() && 
                                          entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName
                                      )
                        )
                        .Select(entity => entity.GetComponent<PourComponent>())
                        .Where(p => p.ItemPrefab != null)
                        .Subscribe(p =>
                        {
                            // The first sighting of a prefab builds its wrappers; a prefab that is
                            // already pooled instead has its surviving wrappers re-parented under
                            // this object and hidden.
                            if (! Pool.ContainsKey(p.ItemPrefab))
                            {
                                var contents = 
                                    ! Pool.ContainsKey(p.ItemPrefab) ?
                                    new List<GameObject>() :
                                    this.Pool[p.ItemPrefab];
                                for (var count = 0; count < WarmUpCount; count++)
                                {
                                    // The empty wrapper named after the prefab is what the pool
                                    // stores and what is moved and shown during a drag.
                                    var go = new GameObject(p.ItemPrefab.name);
                                    p.PourItem = PrefabFactory
                                        .Instantiate(p.ItemPrefab, null, true)
                                        .GetComponent<PourItemComponent>();
                                    p.PourItem.PourPoint = new GameObject(PourPoint).transform;
                                    p.PourPoint = p.PourItem.PourPoint;
                                    // The item is parented before the pour point, so GetChild(0)
                                    // on the wrapper returns the item when a drag starts.
                                    p.PourItem.transform.SetParent(go.transform);
                                    p.PourPoint.SetParent(go.transform);
                                    go.transform.SetParent(this.transform);
                                    // Wrappers stay inactive until a drag takes them.
                                    go.SetActive(false);
                                    contents.Add(go);
                                }
                                this.Pool.Add(p.ItemPrefab, contents);
                            }
                            else
                            {
                                //放回池子。
                                foreach (var go in this.Pool[p.ItemPrefab])
                                {
                                    if (go != null)
                                    {
                                        go.transform.SetParent(this.transform);
                                        go.SetActive(false);
                                    }
                                }
                            }
                        })
                        .AddTo(this.Disposer)
                        .AddTo(ItemDisposer);
                })
                .AddTo(this.Disposer);
            // CombineLatest runs the setup below once both groups have emitted: for each new pour
            // entity with the most recent camera entity, and again for the most recent pour entity
            // whenever another camera entity is added. The bare Subscribe at the end is what
            // activates the chain.
            this.CameraEntities
                .OnAdd()
                .CombineLatest
                (
                    PourEntities.OnAdd(),
                    (cameraEntity, pourEntity) =>
                    {
                        var drag = pourEntity.GetComponent<DragComponent>();
                        var pour = pourEntity.GetComponent<PourComponent>();
                        var camera = cameraEntity.GetComponent<Camera>();
                        // Holds only the animator subscription for the current target, so that
                        // subscription can be dropped when the target clears without touching the
                        // pairing's other subscriptions.
                        var angleDisposer = new CompositeDisposable();
                        drag.DestroyTargetAfterReleaseFalse = false;
                        drag.RenderTouchObjectWhileDragging = false;
                        // Shared by every handler of this pairing, so drag start, drag end, the
                        // update loop and item destruction all act on the one running tween.
                        Tweener tweener = null;
                        // Idle stage navigation while something is held forces Dragging to false,
                        // which runs the drag-end handler below.
                        this.EventSystem
                            .OnEvent<StageNavigationEvent>()
                            .Where
                            (
                                e => 
                                    e.CameraState == CameraState.Idle &&
                                    drag.Target.Value != null
                            )
                            .Subscribe(_ =>
                            {
                                drag.Dragging.Value = false;
                            })
                            .AddTo(this.Disposer)
                            .AddTo(drag.Disposer);
                        // Needs pour.PourItem to be set already when the pairing is made;
                        // destroying that item kills any tween still driving it.
                        pour.PourItem.OnDestroyAsObservable()
                            .Where(_ => tweener != null)
                            .Subscribe(_ =>
                            {
                                tweener.Kill();
                                tweener = null;
                            })
                            .AddTo(this.Disposer)
                            .AddTo(pour.Disposer);
                        // Mirrors pour.Target into drag.Target; DistinctUntilChanged stops the two
                        // targets from echoing each other when the return-to-pool handler clears
                        // pour.Target.
                        pour
                            .Target
                            .DistinctUntilChanged()
                            .Subscribe
                            (
                                t =>
                                {
                                    drag.Target.Value = t;
                                    if (t != null)
                                    {
                                        // Looked up once per target, so the state handler below
                                        // toggles that target's animator.
                                        var animator = t.GetComponentInChildren<Animator>();
                                        //狀態改變時會透過動畫元件開啟與關閉飲料。
                                        pour
                                            .State
                                            .DistinctUntilChanged()
                                            .DoOnCancel(() =>
                                            {
                                                // DoOnCancel runs when angleDisposer disposes this
                                                // subscription, so losing the target resets State to
                                                // None and closes the animator even without a state
                                                // change.
                                                pour.State.Value = PourState.None;
                                                if (animator != null &&
                                                    animator.gameObject.activeInHierarchy &&
                                                    animator.HasParameter(AnimatorParameters.IsOpen)
                                                )
                                                {
                                                    animator.SetBool(AnimatorParameters.IsOpen, false);
                                                }
                                            })
                                            .Subscribe(s =>
                                            {
                                                // The guards skip the animator when it is missing,
                                                // inactive in the hierarchy or lacks the IsOpen
                                                // parameter; any state other than None opens it.
                                                if (animator != null &&
                                                    animator.gameObject.activeInHierarchy &&
                                                    animator.HasParameter(AnimatorParameters.IsOpen)
                                                )
                                                {
                                                    animator.SetBool(AnimatorParameters.IsOpen, s == PourState.None ? false : true);
                                                }
                                            })
                                            .AddTo(this.Disposer)
                                            .AddTo(pour.Disposer)
                                            .AddTo(angleDisposer);
                                    }
                                    else
                                    {
                                        // Target gone: disposing the animator subscription
                                        // triggers the cancel handler above.
                                        angleDisposer.Clear();
                                    }
                                }
                            )
                            .AddTo(this.Disposer)
                            .AddTo(drag.Disposer)
                            .AddTo(pour.Disposer);
                        // Clearing the drag target is the return-to-pool path.
                        drag.Target
                            .DistinctUntilChanged()
                            .Where(t => t == null)
                            .Subscribe
                            (
                                _ =>
                                {
                                    if (pour.Target.Value != null)
                                    {
                                        var go = pour.Target.Value;
                                        // Rotations are reset before hiding, so the next drag
                                        // starts from the rest pose.
                                        pour.PourItem.Axis.localRotation = Quaternion.identity;
                                        pour.PourItem.Center.localRotation = Quaternion.identity;
                                        go.SetActive(false);
                                        // Indexes the entry directly, so this relies on the
                                        // prefab's pool entry from warm-up still existing.
                                        this
                                            .Pool[pour.ItemPrefab]
                                            .Add(go);
                                        // Clearing pour.Target also ends the per-frame loop that
                                        // the drag start began.
                                        pour.Target.Value = null;
                                    }
                                }
                            )
                            .AddTo(this.Disposer)
                            .AddTo(drag.Disposer)
                            .AddTo(pour.Disposer);
                        drag.Dragging
                            .DistinctUntilChanged()
                            .Where
                            (
                                b => 
                                    !b && 
                                    pour.ItemPrefab != null && 
                                    pour.PourItem != null
                            )
                            .Subscribe
                            (
                                unused =>
                                {
                                    if (tweener != null)
                                    {
                                        tweener.Kill();
                                        tweener = null;
                                    }
                                    // If Center is tilted, it eases back over drag.Duration; the
                                    // timer snaps Axis and Center to identity after that same
                                    // delay, so the rest pose holds even if the tween is killed
                                    // first.
                                    if (pour.PourItem.Center.localRotation != Quaternion.identity)
                                    {
                                        tweener = pour.PourItem.Center.DOLocalRotateQuaternion(Quaternion.identity, drag.Duration)
                                            .SetEase(Ease.OutQuad);
                                        Observable.Timer(TimeSpan.FromSeconds(drag.Duration))
                                            .Subscribe(_ =>
                                            {
                                                pour.PourItem.Axis.localRotation = Quaternion.identity;
                                                pour.PourItem.Center.localRotation = Quaternion.identity;
                                            })
                                            .AddTo(this.Disposer)
                                            .AddTo(drag.Disposer)
                                            .AddTo(pour.Disposer);
                                    }
                                    pour.State.Value = PourState.None;
                                }
                            )
                            .AddTo(this.Disposer)
                            .AddTo(drag.Disposer)
                            .AddTo(pour.Disposer);
                        drag.Dragging
                            .DistinctUntilChanged()
                            .Where(b => 
                                b && 
                                pour.ItemPrefab != null
                            )
                            .Subscribe
                            (
                                unused =>
                                {
                                    // The old tween is killed but the variable keeps it; the
                                    // update loop's IsPlaying check treats a killed tween as idle.
                                    if (tweener != null)
                                    {
                                        tweener.Kill();
                                    }
                                    GameObject
                                        target = null;
                                    // If the prefab has no pool entry, nothing else happens, and
                                    // TryGetValue leaves SelectedItems null.
                                    if (Pool
                                        .TryGetValue(pour.ItemPrefab, out this.SelectedItems))
                                    {
                                        // Takes the first live wrapper; destroyed entries met
                                        // before it are collected and pruned, and entries after it
                                        // are left as they are.
                                        foreach (var go in this.SelectedItems)
                                        {
                                            if (go != null)
                                            {
                                                target = go;
                                                break;
                                            }
                                            else
                                            {
                                                this.RemoveItems.Add(go);
                                            }
                                        }
                                        foreach (var go in this.RemoveItems)
                                        {
                                            this.SelectedItems.Remove(go);
                                        }
                                        this.RemoveItems.Clear();
                                        if (target != null)
                                        {
                                            // Child 0 is the item, because of the parenting order
                                            // used during warm-up.
                                            pour.PourItem = target.transform.GetChild(0).GetComponent<PourItemComponent>();
                                            pour.PourPoint = pour.PourItem.PourPoint;
                                            // Renderers under the pour entity's own object decide
                                            // where the item is shown.
                                            var models = pour.GetComponentsInChildren<Renderer>();
                                            // The direction toward the camera, flattened onto the
                                            // horizontal plane.
                                            var front = Vector3.ProjectOnPlane(-camera.transform.forward, Vector3.up);
                                            // Vector3.Angle returns an unsigned 0 to 180 degrees,
                                            // so the item turns about world up by that amount in
                                            // one direction only; when the wrapper's right already
                                            // faces front, the rotation is identity.
                                            var angle = Quaternion.AngleAxis(Vector3.Angle(target.transform.right, front), Vector3.up);
                                            pour.PourItem.transform.rotation = angle;
                                            if (models != null && models.Length > 0)
                                            {
                                                target.transform.position = drag.Position;
                                                // pos is the offset from Model to the item root, so
                                                // adding it to the pour entity's position lands
                                                // Model there. Item at (0,0,0), Model at (0,1,0) and
                                                // pour entity at (5,0,0) give pos (0,-1,0), moving
                                                // the item to (5,-1,0) and Model to (5,0,0) when
                                                // Model moves with the item.
                                                var pos = pour.PourItem.transform.position - pour.PourItem.Model.position;
                                                pour.PourItem.transform.position = pour.transform.position + pos;
                                                // Model copies the first renderer's rotation, so the
                                                // pooled item lines up with the pour entity's
                                                // visible model.
                                                pour.PourItem.Model.rotation = models[0].transform.rotation;
                                            }
                                            else
                                            {
                                                // Without renderers, the wrapper and the item are
                                                // parked below the scene at y = -10.
                                                target.transform.position = new Vector3(0, -10f, 0);
                                                pour.PourItem.transform.position = target.transform.position;
                                            }
                                            // The Center and Axis poses are saved, the item is
                                            // tipped to its pouring pose (Center by pour.Rotate,
                                            // Axis by Swing.MinValue about x), PourPoint copies
                                            // Point's world pose there, and both poses are
                                            // restored. PourPoint thus marks the pouring spot
                                            // while the item itself stays upright.
                                            var curCenterAngle = pour.PourItem.Center.localRotation;
                                            var curAxisAngle = pour.PourItem.Axis.localRotation;
                                            pour.PourItem.Center.Rotate(pour.Rotate);
                                            pour.PourItem.Axis.Rotate(pour.Swing.MinValue * Vector3.right);
                                            pour.PourPoint.position = pour.PourItem.Point.position;
                                            pour.PourPoint.rotation = pour.PourItem.Point.rotation;
                                            pour.PourItem.Center.localRotation = curCenterAngle;
                                            pour.PourItem.Axis.localRotation = curAxisAngle;
                                            // Setting the target also starts the animator
                                            // subscription and the drag.Target mirroring above.
                                            pour.Target.Value = target;
                                            target.SetActive(true);
                                            // Removing the wrapper from the list marks it as in
                                            // use; the return-to-pool path adds it back.
                                            this.SelectedItems.Remove(target);
                                            this.Pool[pour.ItemPrefab] = this.SelectedItems;
                                            // Starting at float.MinValue makes the first cooldown
                                            // check pass at once.
                                            var timing = float.MinValue;
                                            // Runs every frame until pour.Target is cleared;
                                            // completion kills any tween still running.
                                            Observable
                                                .EveryUpdate()
                                                .TakeWhile(_ => pour.Target.Value != null)
                                                .DoOnCompleted(() =>
                                                {
                                                    if (tweener != null)
                                                    {
                                                        tweener.Kill();
                                                    }
                                                })
                                                .Subscribe(_ =>
                                                {
                                                    // New motion starts only when no tween is playing,
                                                    // and in each such frame Axis first snaps back to
                                                    // rest.
                                                    if (tweener == null || !tweener.IsPlaying())
                                                    {
                                                        pour.PourItem.Axis.localRotation = Quaternion.identity;
                                                        if (drag.Release)
                                                        {
                                                            // The cooldown is the larger of Interval and two
                                                            // swing durations: Interval 1 and Duration 0.8 give
                                                            // 1.6 seconds between swing cycles.
                                                            if (Time.time >= timing + Mathf.Max(pour.Interval, 2f * pour.Duration))
                                                            {
                                                                // Reset here so that, once the tilt finishes, the
                                                                // swing can start on the next idle frame; only
                                                                // starting a swing records a new time.
                                                                timing = float.MinValue;
                                                                // Stage one tilts Center to pour.Rotate over
                                                                // RotateDuration.
                                                                if (pour.PourItem.Center.transform.localRotation != Quaternion.Euler(pour.Rotate))
                                                                {
                                                                    tweener = pour.PourItem.Center
                                                                        .DOLocalRotate(pour.Rotate, RotateDuration)
                                                                        .SetEase(Ease.InQuad);
                                                                    pour.State.Value = PourState.None;
                                                                }
                                                                else
                                                                {
                                                                    // Stage two, once Center is tilted: Axis swings to
                                                                    // Swing.MinValue and then to Swing.MaxValue, each
                                                                    // over pour.Duration, and State becomes Completed at
                                                                    // the end.
                                                                    tweener = pour.PourItem.Axis
                                                                        .DOLocalRotate(pour.Swing.MinValue * Vector3.right, pour.Duration)
                                                                        .SetEase(Ease.InQuad);
                                                                    tweener.OnComplete
                                                                    (
                                                                        delegate
                                                                        {
                                                                            tweener = pour.PourItem.Axis
                                                                                .DOLocalRotate(pour.Swing.MaxValue * Vector3.right, pour.Duration)
                                                                                .SetEase(Ease.OutQuad);
                                                                            tweener.OnComplete
                                                                            (
                                                                                () =>
                                                                                {
                                                                                    pour.State.Value = PourState.Completed;
                                                                                }
                                                                            );
                                                                        }
                                                                    );
                                                                    timing = Time.time;
                                                                    // Start opens the animator through the state
                                                                    // subscription; Completed keeps it open, because
                                                                    // only None closes it.
                                                                    pour.State.Value = PourState.Start;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // While drag.Release is false, Center eases back to
                                                            // identity and State returns to None, which closes
                                                            // the animator.
                                                            if (pour.PourItem.Center.localRotation != Quaternion.identity)
                                                            {
                                                                tweener = pour.PourItem.Center.DOLocalRotateQuaternion(Quaternion.identity, RotateDuration)
                                                                    .SetEase(Ease.OutQuad);
                                                            }
                                                            pour.State.Value = PourState.None;
                                                        }
                                                    }
                                                })
                                                .AddTo(this.Disposer)
                                                .AddTo(drag.Disposer)
                                                .AddTo(pour.Disposer);
                                        }
                                    }
                                }
                            )
                        .AddTo(this.Disposer)
                        .AddTo(drag.Disposer)
                        .AddTo(pour.Disposer);
                        // The returned value is ignored; the selector exists only for its setup
                        // side effects.
                        return true;
                    }
                )
                .Subscribe().AddTo(this.Disposer);
                        
        }
}
