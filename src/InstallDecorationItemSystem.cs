/*
 * Builds a decoration item from each install entity and keeps each item's star markers showing
 * whether it is still locked. For every install entity, the install prefab is instantiated under
 * it and given the item level, price, prefab and icon. When the level is even, the first two stars
 * are moved. For each coin entity, star visibility is recomputed for all decoration items whenever
 * coins, player level or score change, and for a single item when a decoration entity is added.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class InstallDecorationItemSystem : SystemBehaviour
{
    private IGroup CoinEntities;
    private IGroup DecorationItemEntities;
    private IGroup InstallDecorationItemEntities;

    // 주입
    [Inject] GameDataSystem GameData { get; set; }
 
    // 초기화
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);

        InstallDecorationItemEntities = CreateGroup(typeof(InstallDecorationItemComponent));
        DecorationItemEntities = CreateGroup(typeof(DecorationItemComponent));
        CoinEntities = CreateGroup(typeof(CoinComponent), typeof(PlayerDataComponent));
    }

    // 스트림 처리
    public override void OnEnable() {
        base.OnEnable();

        // 시작할 때 장식 인스톨
        InstallDecorationItemEntities.OnAdd()
            .Subscribe(entity =>
            {
                var idic = entity.GetComponent<InstallDecorationItemComponent>();
                // The installer's transform becomes the parent of the new decoration item.
                var prefab = this.PrefabFactory.Instantiate(idic.InstallPrefab, idic.transform);
                var dic = prefab.GetComponent<DecorationItemComponent>();

                dic.ItemLevel = idic.ItemLevel;
                dic.Price = idic.Price;
                dic.ItemPrefab = idic.ItemPrefab;
                dic.ItemIcon.sprite = idic.IconSprite;
                dic.CoinPrice.text = dic.Price.AsString();

                // Even levels move stars 0 and 1 to the midpoints of their neighbours. With stars
                // at x = -1, 0, 1, they move to -0.5 and 0.5, so the pair shown for level 2 is
                // centred. This needs at least three stars.
                if (dic.ItemLevel % 2 == 0)
                {
                    Vector3 position1 = 0.5f * (dic.Stars[0].transform.localPosition + dic.Stars[1].transform.localPosition);
                    Vector3 position2 = 0.5f * (dic.Stars[1].transform.localPosition + dic.Stars[2].transform.localPosition);

                    dic.Stars[0].transform.localPosition = position1;
                    dic.Stars[1].transform.localPosition = position2;
                }
            })
            .AddTo(this.Disposer);

        // Each coin entity sets up its own merged stream, which is disposed with that coin
        // component.
        CoinEntities.OnAdd()
            .Subscribe(entity =>
            {
                var coinComponent = entity.GetComponent<CoinComponent>();

                // 코인, 레벨, 현재 점수가 바뀌면 해금할 수 있는 아이템들을 검색함
                Observable.Merge(
                    Observable.Merge(
                        Observable.Merge(
                            coinComponent.Amount.DistinctUntilChanged()
                                .Select(_ => DecorationItemEntities.Entities.ToArray()),
                            GameData.PlayerLevel.DistinctUntilChanged()
                                .Select(_ => DecorationItemEntities.Entities.ToArray())),
                        GameData.Score.DistinctUntilChanged()
                            .Select(_ => DecorationItemEntities.Entities.ToArray())),
                    
                    // Stream
                    DecorationItemEntities.OnAdd()
                        .Select(e => new IEntity[] { e }))
                        .Subscribe(entities => {
                            
                            // Value changes pass a snapshot of all decoration entities, while
                            // additions pass only the new one.
                            entities.ForEachRun(e => {

                                // Stars depend only on ItemLevel and player level. They are all
                                // hidden at level 0 or when unlocked, only the middle star shows
                                // at 1, the first two show at 2, and all three show above that.
                                var dic = e.GetComponent<DecorationItemComponent>();

                                // 레벨 제한이 없거나 이미 해금되었을 때
                                if (dic.ItemLevel == 0 || GameData.PlayerLevel.Value >= dic.ItemLevel)
                                {
                                    foreach (var s in dic.Stars)
                                        s.SetActive(false);
                                }
                                else if (dic.ItemLevel == 1)
                                {
                                    dic.Stars[0].SetActive(false);
                                    dic.Stars[1].SetActive(true);
                                    dic.Stars[2].SetActive(false);
                                }
                                else if (dic.ItemLevel == 2)
                                {
                                    dic.Stars[0].SetActive(true);
                                    dic.Stars[1].SetActive(true);
                                    dic.Stars[2].SetActive(false);
                                }
                                else
                                {
                                    foreach (var s in dic.Stars)
                                        s.SetActive(true);
                                }
                            });
                        })
                        .AddTo(this.Disposer)
                        .AddTo(coinComponent.Disposer);

            })
            .AddTo(this.Disposer);
    }

}
