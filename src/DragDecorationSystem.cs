/*
 * Keeps a pool of hidden decoration item instances per item prefab and hands one to a decoration
 * entity when a drag starts, but only if the player's level and coins meet that item's
 * requirements. Pool filling starts on the first of four triggers: a finished recipe, a restarted
 * recipe, the camera resting on the cleaning target, or the next frame when the PlayerPrefs flag
 * is above zero. Each coin entity wires drag handling onto every decoration entity. When an
 * entity's drag target goes back to null, its instance is hidden and returned to the pool. Pool,
 * SelectedItems and RemoveItems are shared by all entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;
using DG.Tweening;

public class DragDecorationSystem : SystemBehaviour
{
    private IGroup DecorationItemEntities;
    private IGroup CoinsEntities;

    /// <summary>
    /// Maps each item prefab to its inactive instances, all parented to this system's transform.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Holds only the pool-filling subscription, so it can be cleared before that subscription is
    /// made.
    /// </summary>
    CompositeDisposable ItemDisposer = new CompositeDisposable();
    /// <summary>
    /// TryGetValue overwrites this field, so it refers to the pool's own list and removals from it
    /// change the pool entry directly.
    /// </summary>
    List<GameObject> SelectedItems = new List<GameObject>();
    /// <summary>
    /// Scratch list of destroyed entries found during a scan, emptied after each scan.
    /// </summary>
    List<GameObject> RemoveItems = new List<GameObject>();

    /// <summary>
    /// Instances created for each added decoration entity; with 1, two entities sharing a prefab
    /// give that prefab two pooled instances.
    /// </summary>
    const int WarmUpCount = 1;

    // 주입
    [Inject] StageNavigationEntities StageNavigationEntities { get; set; }
    [Inject] StreamSystem StreamSystem { get; set; }
    [Inject] GameDataSystem GameData { get; set; }
 
    // 초기화
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Animator is part of the group so the refusal animation can be played on a failed pick.
        DecorationItemEntities = CreateGroup(typeof(DecorationItemComponent), typeof(DragComponent), typeof(Animator));
        CoinsEntities = CreateGroup(typeof(CoinComponent), typeof(PlayerDataComponent));
    }

    // 스트림 처리
    public override void OnEnable() {
        base.OnEnable();

        // 게임이 시작되고 짧은 시간 이후 혹은 요리 끝났을 때 뜨도록
        this.StreamSystem.RecipeCompletedAndFaded
            .Where(e => e != null)
            .Select(_ => false)
            .Merge(this.StreamSystem.RecipeRestartedAndFaded
                .Where(e => e != null)
                .Select(_ => false))
            .Merge(this.StreamSystem.CameraStream
                .Where(cc => cc.CameraTarget.Value.Type == CameraTargetTag.Cleaning && cc.State.Value == CameraState.Idle)
                .Select(_ => true))
            .Merge(Observable.NextFrame(FrameCountType.Update) 
                .Where<UniRx.Unit>(_ => PlayerPrefs.HasKey(DecorationParameters.IsFirstEatingMeal) && PlayerPrefs.GetInt(DecorationParameters.IsFirstEatingMeal) > 0)
                .Select(_ => true)) 
            .FirstOrDefault()
            .Subscribe(force =>
            {
                // Drops any earlier pool-filling subscription before making a new one.
                this.ItemDisposer.Clear();

                // Pool에 넣기
                DecorationItemEntities.OnAdd()
                    .Select(entity => entity.GetComponent<DecorationItemComponent>())
                    .Where(di => di.ItemPrefab != null)
                    .Subscribe(di =>
                    {
                        // An existing list is extended rather than replaced, so instances added
                        // for earlier entities are kept.
                        var list = Pool.ContainsKey(di.ItemPrefab) ? Pool[di.ItemPrefab] : new List<GameObject>();

                        for (var i = 0; i < WarmUpCount; ++i)
                        {
                            var item = this.PrefabFactory.Instantiate(di.ItemPrefab, transform);
                            // Scale is multiplied onto the prefab's own scale.
                            item.transform.localScale *= DecorationParameters.Scale;
                            item.SetActive(false);
                            list.Add(item);
                        }

                        if (Pool.ContainsKey(di.ItemPrefab))
                            Pool[di.ItemPrefab] = list;
                        else
                            Pool.Add(di.ItemPrefab, list);
                    })
                    .AddTo(this.Disposer)
                    .AddTo(this.ItemDisposer);

            }).AddTo(this.Disposer);

        // Coins
        CoinsEntities.OnAdd()
            .Subscribe(coinsEntity =>
            {
                var coinComponent = coinsEntity.GetComponent<CoinComponent>();

                // Runs per coin entity, so each decoration entity's handlers read that entity's
                // coin amount.
                DecorationItemEntities.OnAdd()
                    .Subscribe(entity =>
                    {
                        var dic = entity.GetComponent<DecorationItemComponent>();
                        var dc = entity.GetComponent<DragComponent>();
                        var animator = entity.GetComponent<Animator>();

                        // Both release flags are forced off for every decoration entity, whatever
                        // the prefab set.
                        dc.DestroyTargetAfterReleaseTrue = false;
                        dc.DestroyTargetAfterReleaseFalse = false;

                        // 새로 검색할 때 초기화
                        GameObject target = null;

                        // The local target is non-null only while this entity holds a pooled
                        // instance, so a null Target hides that instance and appends it to its
                        // prefab's list.
                        dc.Target.DistinctUntilChanged()
                            .Where(t => t == null && target != null)
                            .Subscribe(_ =>
                            {
                                target.SetActive(false);
                                Pool[dic.ItemPrefab].Add(target);
                                target = null;
                            })
                            .AddTo(this.Disposer)
                            .AddTo(dc.Disposer);

                        // On each drag start, an item is taken from the pool only when the prefab
                        // is set, player level is at least ItemLevel and coins are at least Price;
                        // otherwise the Confirming state plays on animator layer 1.
                        dc.Dragging.DistinctUntilChanged()
                            .Where(b => b == true)
                            .Subscribe(_ =>
                            {
                                // 클릭했을 때
                                if (dic.ItemPrefab != null && GameData.PlayerLevel.Value >= dic.ItemLevel && coinComponent.Amount.Value >= dic.Price)
                                {
                                    // 풀에서 아이템 목록을 가져올 때
                                    if (Pool.TryGetValue(dic.ItemPrefab, out SelectedItems))
                                    {
                                        // 아이템을 캐내는 과정
                                        foreach (GameObject item in SelectedItems)
                                        {
                                            // Destroyed Unity objects compare equal to null, so
                                            // the first live instance is taken. For example,
                                            // [destroyed, A, B] gives target A and queues the
                                            // destroyed entry.
                                            if (item != null)
                                            {
                                                target = item;
                                                break;
                                            }
                                            else
                                                RemoveItems.Add(item);
                                        }

                                        // 새로운 상태 업데이트
                                        foreach (GameObject item in RemoveItems)
                                        {
                                            // Removal happens after the loop because a list cannot
                                            // change while foreach walks it.
                                            SelectedItems.Remove(item);
                                        }
                                        RemoveItems.Clear();

                                        // An empty or all-destroyed list leaves target null, and
                                        // no new instance is created.
                                        if (target != null)
                                        {
                                            dc.Target.Value = target;
                                            // Placed at the touch object's position before it
                                            // becomes visible.
                                            target.transform.position = dc.TouchObject.transform.position;
                                            target.SetActive(true);

                                            // 새로운 상태 업데이트
                                            SelectedItems.Remove(target);
                                            // Stores the same list reference back, since
                                            // SelectedItems already is the pool's list.
                                            Pool[dic.ItemPrefab] = SelectedItems;
                                        }
                                    }
                                }
                                // Animator
                                else
                                    animator.Play(AnimatorParameters.Confirming, 1);
                            })
                            .AddTo(this.Disposer)
                            .AddTo(coinComponent.Disposer)
                            .AddTo(dc.Disposer);
                    })
                    .AddTo(this.Disposer)
                    .AddTo(coinComponent.Disposer);

            }).AddTo(this.Disposer);
    }

}
