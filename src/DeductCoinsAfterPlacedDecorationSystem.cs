/*
 * Charges coins when a decoration is placed and desaturates items the player cannot afford. The
 * setup runs inside the CombineLatest selector, so it starts only once a coin entity has been
 * added and the decoration panel stage toggle stream has produced a value. For each decoration
 * group, a change of released object refunds the previous object's price, deducts the new one,
 * posts a sound event through the Fabric EventManager and plays a puff particle at the group. A
 * merged stream sets each item's desaturation to 0 when it is affordable and to 1 otherwise.
 */
using System;
using System.Linq;
using AlphaECS;
using Fabric;
using UniRx;
using UnityEngine;
using Zenject;

public class DeductCoinsAfterPlacedDecorationSystem : AlphaECS.Unity.SystemBehaviour
{
    private const string DecorationPanel = "DecorationPanel";
    private const string DecorationPositive = "decorationBar/Positive";

    [Inject]
    private GameDataSystem GameData { get; set; }

    [Inject]
    private StageToggleEntities StageToggleEntities { get; set; }

    private EventManager FabricManager
    {
        get { return EventManager.Instance; }
    }

    private IGroup CoinEntities;
    private IGroup DecorationItemEntities;
    private IGroup ParticlesEntities;
    private IGroup DecorationGroupComponentEntities;
    /// <summary>
    /// Scratch value for the charge calculation. It is read from the coin amount, adjusted, then
    /// written back.
    /// </summary>
    private int amount;
    /// <summary>
    /// Seconds the puff particles stay active before they are switched off.
    /// </summary>
    private float particleDuration = 2.8f;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        CoinEntities = CreateGroup(typeof(CoinComponent), typeof(PlayerDataComponent));
        DecorationItemEntities = CreateGroup(typeof(DesaturatedShaderComponent), typeof(DecorationItemComponent),
            typeof(DragComponent));
        DecorationGroupComponentEntities = CreateGroup(typeof(DecorationGroupComponent));
        ParticlesEntities = CreateGroup(typeof(DecorationParticleComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        var decorationPanel = StageToggleEntities.GetStageToggleAsync(DecorationPanel, true);

        CoinEntities.OnAdd().CombineLatest(decorationPanel, (coinEntity, mainPanel) =>
        {
            var coinComponent = coinEntity.GetComponent<CoinComponent>();

            DecorationGroupComponentEntities
                .OnAdd()
                .Subscribe(entity =>
                {
                    var groupComponent = entity.GetComponent<DecorationGroupComponent>();

                    // Pairwise emits only from the second distinct value onward, pairing it with
                    // the value before. The filter drops changes to null, so clearing an object
                    // neither charges nor refunds.
                    groupComponent.ReleasedObject
                        .DistinctUntilChanged()
                        .Pairwise()
                        .Where(pairwise => pairwise.Current != null)
                        .Subscribe(pairwise =>
                        {
                            // Example: with 100 coins, a previous object priced 30 and a new one
                            // priced 50, the result is 100 + 30 - 50 = 80.
                            amount = coinComponent.Amount.Value;

                            if (pairwise.Previous != null)
                            {
                                amount += pairwise.Previous.Price;
                            }

                            amount -= pairwise.Current.Price;
                            coinComponent.Amount.Value = amount;
                            FabricManager.PostEvent(DecorationPositive);
                            SetParticle(pairwise.Current, groupComponent.transform);
                        }).AddTo(Disposer).AddTo(groupComponent.Disposer);
                }).AddTo(Disposer);

            // Coin, player level and score changes each re-check a snapshot of all current items.
            // A newly added item is checked on its own.
            Observable.Merge(
                    Observable.Merge(
                        Observable.Merge(
                                coinComponent.Amount.DistinctUntilChanged()
                                    .Select(_ => DecorationItemEntities.Entities.ToArray()),
                                GameData.PlayerLevel.DistinctUntilChanged()
                                    .Select(_ => DecorationItemEntities.Entities.ToArray()))
                            .Merge(GameData.Score.DistinctUntilChanged()
                                .Select(_ => DecorationItemEntities.Entities.ToArray())),
                        DecorationItemEntities.OnAdd().Select(entity => new[] { entity }))
                ).Subscribe(entities =>
                {
                    entities.ForEachRun(entity =>
                    {
                        var dragComponent = entity.GetComponent<DragComponent>();
                        var item = entity.GetComponent<DecorationItemComponent>();
                        var desaturated = entity.GetComponent<DesaturatedShaderComponent>();

                        // Both conditions must hold, and equality counts as affordable. At level 2
                        // with 50 coins, an item of level 2 and price 50 gets desaturation 0.
                        if (GameData.PlayerLevel.Value >= item.ItemLevel && coinComponent.Amount.Value >= item.Price)
                        {
                            desaturated.DesaturationLevel.Value = 0;
                        }
                        else
                        {
                            desaturated.DesaturationLevel.Value = 1;
                        }
                    });
                }).AddTo(Disposer).AddTo(coinComponent.Disposer);

            // The selector's return value is unused, and the empty Subscribe below is what
            // activates the chain.
            return true;
        }).Subscribe().AddTo(Disposer);
    }

    /// <summary>
    /// Picks a wide particle for Cloth objects and a non-wide one for every other type. It then
    /// moves that particle to the target, turns its puff objects on and switches them off after
    /// particleDuration seconds.
    /// </summary>
    private void SetParticle(DecorationObjectComponent objectComponent, Transform targetTransform)
    {
        DecorationParticleComponent targetComponent = null;

        ParticlesEntities.Entities.Select(p => p.GetComponent<DecorationParticleComponent>()).ForEachRun(particleComponent =>
                {
                    if (objectComponent.Type == DecorationItemType.Cloth && particleComponent.isWide)
                    {
                        targetComponent = particleComponent;
                    }
                    else if (!particleComponent.isWide && objectComponent.Type != DecorationItemType.Cloth)
                    {
                        targetComponent = particleComponent;
                    }

                    // targetComponent keeps the latest match. Once any match exists, this block
                    // also runs on later iterations.
                    if (targetComponent != null)
                    {
                        targetComponent.transform.position = targetTransform.position;

                        foreach (var particle in targetComponent.puffParticles)
                        {
                            particle.SetActive(true);
                        }

                        // The timer is tied to both the system and the particle disposers, so the
                        // switch-off is dropped if either is disposed first.
                        Observable.Timer(TimeSpan.FromSeconds(particleDuration)).Subscribe(_ =>
                        {
                            foreach (var particle in targetComponent.puffParticles)
                            {
                                particle.SetActive(false);
                            }
                        }).AddTo(Disposer).AddTo(targetComponent.Disposer);
                    }
                }
            );
    }
}
