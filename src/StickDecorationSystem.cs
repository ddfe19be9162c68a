/*
 * Manages reusable stick decoration objects for entities that carry both a
 * StickDecorationComponent and a DragComponent. Inactive instances are kept per prefab in Pool.
 * Starting a drag takes an instance from Pool and makes it the drag target, and Dragged records
 * it. Ending a drag either drops it with physics into Released or returns it to Pool. Stepping
 * backward in stage navigation hides pooled instances and destroys released ones, and the camera
 * idling on the Cleaning target empties all three collections.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class StickDecorationSystem : SystemBehaviour
{
    /// <summary>
    /// Instantiated at most once, on the first landing collision; that one particle system is then
    /// moved and replayed for every later landing.
    /// </summary>
    public GameObject BreadCollisonParticlePrefab;

    [Inject]
    public StreamSystem StreamSystem { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    /// <summary>
    /// Holds only entities that have both StickDecorationComponent and DragComponent.
    /// </summary>
    private IGroup StickDecorationEntities;
    private ParticleSystem collisionParticle;

    /// <summary>
    /// Holds only the destroy-watchers made in CreateStickDecoration, so they can be disposed on
    /// their own before a cleanup.
    /// </summary>
    private CompositeDisposable StickDecorationDisposer = new CompositeDisposable();

    /// <summary>
    /// Instances that were dropped and left in the scene; they are destroyed when navigation steps
    /// backward.
    /// </summary>
    private List<GameObject> Released = new List<GameObject>();
    /// <summary>
    /// Inactive instances ready for reuse, keyed by the prefab they were made from.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// The instance currently attached to each drag, present only between drag start and drag end.
    /// </summary>
    private Dictionary<DragComponent, GameObject> Dragged = new Dictionary<DragComponent, GameObject>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        StickDecorationEntities = CreateGroup(typeof(StickDecorationComponent), typeof(DragComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StreamSystem.CameraStream.Subscribe(cc =>
            {
                if(cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle) return;

                // Disposing the destroy-watchers first stops the destroy call below from making a
                // replacement for every pooled object.
                StickDecorationDisposer.Clear();
                StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0f));
                Released.Clear();
                Dragged.Clear();
                Pool.Clear();
            })
            .AddTo(Disposer);

        StickDecorationEntities.OnAdd().Subscribe(entity =>
        {
            StickDecorationComponent stickDecoration = entity.GetComponent<StickDecorationComponent>();
            DragComponent drag = entity.GetComponent<DragComponent>();

            // One instance is made ahead of time and parked inactive in the pool, so the first
            // drag does not need to instantiate.
            GameObject stickTemp = CreateStickDecoration(stickDecoration, drag);

            if (!Pool.ContainsKey(stickDecoration.StickPrefab))
                Pool.Add(stickDecoration.StickPrefab, new List<GameObject>());

            Pool[stickDecoration.StickPrefab].Add(stickTemp);
            stickTemp.SetActive(false);

            // Pairwise yields previous and current values. Going from step 2 stage 3 to step 2
            // stage 1, or from any step 2 to step 1, counts as moving backward.
            StageNavigationEntities.CurrentStepStage.DistinctUntilChanged().Pairwise().Subscribe(e =>
            {
                if (e.Current.Step < e.Previous.Step || (e.Current.Step == e.Previous.Step && e.Current.Stage < e.Previous.Stage))
                {
                    if (Pool.ContainsKey(stickDecoration.StickPrefab))
                    {
                        foreach (GameObject item in Pool[stickDecoration.StickPrefab])
                            item.SetActive(false);

                        // All released instances are destroyed here, whichever prefab they came
                        // from.
                        foreach (GameObject item in Released)
                            GameObject.Destroy(item);

                        Released.Clear();
                    }

                    // Undoes what a release did to the drag object: it is shown again, its
                    // colliders are re-enabled and it is marked active.
                    if (!drag.gameObject.activeSelf)
                    {
                        drag.gameObject.SetActive(true);

                        foreach (Collider item in drag.Colliders)
                            item.enabled = true;

                        drag.Activate.Value = true;
                    }
                }
            }).AddTo(Disposer).AddTo(stickDecoration.Disposer);

            // DistinctUntilChanged means only the change to true starts a drag, so a repeated true
            // does not take a second instance.
            drag.Dragging.DistinctUntilChanged().Where(b => b && stickDecoration.StickPrefab != null).Subscribe(e =>
            {
                // The first pooled instance is reused. The pool only gets a fresh instance when it
                // is empty.
                GameObject findObj = Pool.ContainsKey(stickDecoration.StickPrefab) && Pool[stickDecoration.StickPrefab].Count > 0
                    ? Pool[stickDecoration.StickPrefab][0]
                    : CreateStickDecoration(stickDecoration, drag);
                if (findObj == null) return;
                // Removed from the pool so the same instance cannot be handed to two drags.
                if (Pool.ContainsKey(stickDecoration.StickPrefab)) Pool[stickDecoration.StickPrefab].Remove(findObj);
                findObj.SetActive(true);

                if (Dragged.ContainsKey(drag)) Dragged[drag] = findObj;
                else Dragged.Add(drag, findObj);

                // The instance takes the full pose and scale of the touch object before it becomes
                // the drag target.
                findObj.transform.position = drag.TouchObject.transform.position;
                findObj.transform.rotation = drag.TouchObject.transform.rotation;
                findObj.transform.localScale = drag.TouchObject.transform.localScale;
                drag.Target.Value = findObj;
            }).AddTo(Disposer).AddTo(drag.Disposer);

            drag.Dragging.DistinctUntilChanged().Where(b => !b && Dragged.ContainsKey(drag) && Dragged[drag] != null).Subscribe(e =>
            {
                // A release leaves the instance in the scene under physics. A drag that ends
                // without release sends it back to the pool.
                if (drag.Release)
                {
                    drag.gameObject.SetActive(false);

                    Rigidbody rigidbody = Dragged[drag].GetComponentInChildren<Rigidbody>();
                    rigidbody.isKinematic = false;

                    var go = Dragged[drag];

                    if (!Released.Contains(go.gameObject))
                        Released.Add(go.gameObject);

                    if (go != null)
                    {
                        // FirstOrDefault keeps only the first collision. TakeWhile ends the stream
                        // once the object is destroyed, and the null filter skips the default
                        // value this produces.
                        go.OnCollisionEnterAsObservable()
                            .TakeWhile((collison) => go != null)
                            .FirstOrDefault()
                            .Where((collison) => collison != null)
                            .Subscribe
                            (
                                (collison) =>
                                {
                                    // When the hit object has an InteractableComponent, the stick
                                    // is attached to that object's parent instead of to the object
                                    // itself.
                                    if (collison.transform.GetComponent<InteractableComponent>() != null)
                                        go.transform.SetParent(collison.transform.parent);
                                    else
                                        go.transform.SetParent(collison.transform);

                                    // After landing, the stick keeps only vertical movement.
                                    rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                                    // Random.Range(0, 3) returns 0, 1 or 2, so the yaw is 45, 135
                                    // or 225 degrees. Pitch and roll are drawn from the DipAngle
                                    // range.
                                    go.transform.eulerAngles = new Vector3(
                                        UnityEngine.Random.Range(stickDecoration.DipAngle.MinValue, stickDecoration.DipAngle.MaxValue),
                                        45.0f * (UnityEngine.Random.Range(0, 3) * 2 + 1),
                                        UnityEngine.Random.Range(stickDecoration.DipAngle.MinValue, stickDecoration.DipAngle.MaxValue));

                                    if (collisionParticle == null) collisionParticle = GameObject.Instantiate(BreadCollisonParticlePrefab).GetComponent<ParticleSystem>();
                                    collisionParticle.transform.position = collison.contacts.FirstOrDefault().point;
                                    collisionParticle.Play();

                                    //Publish Add Breads To Record System
                                    EventSystem.Publish(new RecordStickDecorationAdd(go));
                                }
                            )
                            .AddTo(Disposer)
                            .AddTo(stickDecoration.Disposer);
                    }

                    //Disable Touch 
                    foreach (Collider col in drag.Colliders)
                        col.enabled = false;
                }
                else
                {
                    // Not released, so the instance is hidden and returned to its prefab's pool.
                    if (!Pool.ContainsKey(stickDecoration.StickPrefab))
                        Pool.Add(stickDecoration.StickPrefab, new List<GameObject>());

                    Dragged[drag].SetActive(false);
                    Pool[stickDecoration.StickPrefab].Add(Dragged[drag]);
                }

                // Runs on both branches, so the drag holds no instance until its next drag starts.
                Dragged.Remove(drag);
            }).AddTo(Disposer).AddTo(stickDecoration.Disposer);

        }).AddTo(Disposer);
    }

    /// <summary>
    /// Returns null while the application is quitting. Otherwise it instantiates the prefab and
    /// watches for that object's destruction. When the object is destroyed, a new inactive instance
    /// is made and pooled, and the drag's entry is removed from Dragged. Every replacement gets its
    /// own watcher the same way, so the pool is refilled each time an instance is destroyed.
    /// </summary>
    private GameObject CreateStickDecoration(StickDecorationComponent stick, DragComponent drag)
    {
        if (EcsApplication.IsQuitting) return null;

        GameObject stickTemp = PrefabFactory.Instantiate(stick.StickPrefab, transform, true);

        stickTemp.OnDestroyAsObservable().Subscribe(_ =>
        {
            GameObject stickNew = CreateStickDecoration(stick, drag);

            if (Dragged.ContainsKey(drag)) Dragged.Remove(drag);

            // Skipping the pool step during shutdown keeps null out of the pool.
            if (stickNew == null) return;

            if (!Pool.ContainsKey(stick.StickPrefab)) Pool.Add(stick.StickPrefab, new List<GameObject>());
            if (!Pool[stick.StickPrefab].Contains(stickNew)) Pool[stick.StickPrefab].Add(stickNew);
            stickNew.SetActive(false);
        })
        .AddTo(Disposer).AddTo(stick.Disposer)
        .AddTo(StickDecorationDisposer);

        return stickTemp;
    }
}
