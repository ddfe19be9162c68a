/*
 * Manages each tablecloth's pool of dirt spot sprites: it spawns hidden spots ahead of time,
 * scatters them near food when it is eaten, and plays the clean-up effect when the cloth becomes
 * clean. Eating food sets DirtComponent.IsDirty to true and activates up to half of RaycastNum
 * pooled spots around the food. SpongeSystem hides spots and sets IsDirty to false, which triggers
 * the particle, the sound and the destruction of the spots here. The pool top-up runs when
 * progression reaches Step4 of Stage1. Sorting orders are shared across all tablecloths, one per
 * prefab.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class TableclothSystem : SystemBehaviour
{
    [Inject] private StreamSystem StreamSystem;
    private IGroup tableclothGroup;
    private IGroup dishPartGroup;
    /// <summary>
    /// Holds the last sorting order handed out. Each new prefab gets the next value, and
    /// SortingOrderTable reuses it for later copies of that prefab, so all spots of one prefab
    /// share an order.
    /// </summary>
    private int SortingOrder;
    private Dictionary<GameObject, int> SortingOrderTable = new Dictionary<GameObject, int>();

    Fabric.EventManager FabricManager { get { return Fabric.EventManager.Instance; } }
    /// <summary>
    /// Fabric event name posted when a cloth becomes clean.
    /// </summary>
    private const string CleaningSuccess = "cleaning/success";
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        tableclothGroup = CreateGroup(typeof(TableclothComponent), typeof(DirtComponent), typeof(ViewComponent));
        dishPartGroup = CreateGroup(typeof(DishPartComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        tableclothGroup.OnAdd().Subscribe(entity =>
        {
            var tablecloth = entity.GetComponent<TableclothComponent>();
            var dirt = entity.GetComponent<DirtComponent>();
            var view = entity.GetComponent<ViewComponent>();

            // DistinctUntilChanged plus Skip(1) drops the initial value and any repeats, so only
            // an actual change to false fires.
            dirt.IsDirty.DistinctUntilChanged().Skip(1).Where(b => !b).Subscribe(b =>
            {
                tablecloth.CleanUpParticle.Play();
                FabricManager.PostEvent(CleaningSuccess, Fabric.EventAction.PlaySound);
                var transforms = new List<GameObject>();
                // Collects the children of this system's transform, where spawned spots are
                // parented, and passes them and the pool to the Destroy coroutine extension.
                for (var i = 0; i < transform.childCount; i++)
                {
                    transforms.Add(transform.GetChild(i).gameObject);
                }
                StartCoroutine(transforms.Destroy(0));
                StartCoroutine(tablecloth.DirtySpotsPool.Destroy(0));
            }).AddTo(Disposer).AddTo(view.Disposer);

            StreamSystem.ProgressionStream.Where(s => s.State.Step == Step.Step4 && s.State.Stage == Stage.Stage1).Subscribe(s =>
            {
                // The pool is topped up to RaycastNum hidden spots. For example, RaycastNum 20
                // with 12 non-null hidden spots creates 8 more; Max keeps an over-full pool from
                // giving a negative count.
                var spareDirtySpotsCount = tablecloth.RaycastNum - tablecloth.DirtySpotsPool.Where(g => g != null && !g.activeSelf).Count();
                spareDirtySpotsCount = Mathf.Max(0, spareDirtySpotsCount);
                /* Add more dirty spots in advance. */
                for (var i = 0; i < spareDirtySpotsCount; i ++)
                {
                    // The random prefab and random flips vary the look. Spots are spawned hidden
                    // so the food handler can activate them later.
                    var prefab = tablecloth.DirtySpotPrefabs[Random.Range(0, tablecloth.DirtySpotPrefabs.Length)];
                    var go = PrefabFactory.Instantiate(prefab, transform, true);
                    var spriteRenderer = go.GetComponent<SpriteRenderer>();
                    spriteRenderer.flipX = Random.Range(0, 2) == 0 ? true : false;
                    spriteRenderer.flipY = Random.Range(0, 2) == 0 ? true : false;
                    go.SetActive(false);

                    if (SortingOrderTable.ContainsKey(prefab))
                    {
                        spriteRenderer.sortingOrder = SortingOrderTable[prefab];
                    }
                    else
                    {
                        SortingOrder++;
                        spriteRenderer.sortingOrder = SortingOrder;
                        SortingOrderTable.Add(prefab, SortingOrder);
                    }

                    tablecloth.DirtySpotsPool.Add(go);
                }
            }).AddTo(Disposer).AddTo(view.Disposer);

            EventSystem.OnEvent<FoodEatenEvent>()
                .Where(_ =>
                {
                    /* Keep checking if decor is ready. */
                    var decor = dishPartGroup.Entities.Select(d => d.GetComponent<DishPartComponent>().gameObject).ToArray();
                    // Lets the event through only when at most two dish parts exist or at most two
                    // of them are hidden.
                    return
                        decor.Count() <= 2 ||
                        decor.Where(d => !d.activeSelf).Count() <= 2;
                })
                .Subscribe(f =>
            {
                var t = f.Food.transform;
                /* Get horizontal dir from character to food */
                var normal = t.position - f.Character.GetComponent<ViewComponent>().Transforms[0].position;
                // Zeroing y before normalising keeps the spread horizontal.
                normal.y = 0;
                normal = normal.normalized;
                /* Set clean up false to mark table dirty. */
                dirt.IsDirty.Value = true;

                // Spots are scattered from the point on the constrain area nearest the food. Each
                // lies within RangeAngle degrees either side of the character-to-food direction
                // and RangeMin to RangeMax away, is pulled back onto the area, and is raised 0.015
                // to sit above the cloth.
                var closestPoint = tablecloth.ConstrainArea.ClosestPointOnBounds(t.position);
                var pos = Vector3.zero;
                /* Fix a set of points when there is food eaten. */
                for (var i = 0; i < 0.5f * tablecloth.RaycastNum; i++)
                {
                    // The loop runs ceil(RaycastNum / 2) times; RaycastNum 9 gives i = 0 to 4,
                    // which is five spots.
                    var distance = Random.Range(tablecloth.RangeMin, tablecloth.RangeMax);
                    var angle = Random.Range(-tablecloth.RangeAngle, tablecloth.RangeAngle);

                    pos = closestPoint + distance * (Quaternion.AngleAxis(angle, Vector3.up) * normal).normalized;
                    pos = tablecloth.ConstrainArea.ClosestPointOnBounds(pos);
                    pos += 0.015f * Vector3.up;

                    // Only hidden pool spots are reused. Once none remain, the remaining spots for
                    // this meal are skipped.
                    var go = tablecloth.DirtySpotsPool.Where(g => !g.activeSelf).FirstOrDefault();
                    if (go != null)
                    {
                        go.SetActive(true);
                        go.transform.position = pos;
                        var spriteRenderer = go.GetComponent<SpriteRenderer>();
                        // Tints the spot with the eaten food's colour.
                        spriteRenderer.color = f.Food.Color;
                    }
                }
            }).AddTo(Disposer).AddTo(view.Disposer);
        }).AddTo(Disposer);
    }
}
