/*
 * Drives decoration visuals. Released items that are dismissed spawn a particle burst, and each
 * item's Animator plays Afford or CannotAfford. An item counts as affordable when its ItemLevel is
 * at or below the player level and its Price is at or below the coin amount. For every decoration
 * entity with an Animator, and every coin entity reported by the coin group's add stream, three
 * subscriptions re-check affordability: when the item is enabled, when the player level changes
 * and when the coin amount changes. Each subscription is added to the system's, the item's and the
 * coin's disposers, so disposing any of them ends it.
 */
using System;
using System.Linq;
using AlphaECS;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class DecorationVFXSystem : AlphaECS.Unity.SystemBehaviour
{
    public ParticleSystem DismissParticlePrefab;
    private IGroup DecorationItems;
    private IGroup Coins;

    [Inject]
    private GameDataSystem GameData { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DecorationItems = CreateGroup(typeof(DecorationItemComponent), typeof(Animator));
        Coins = CreateGroup(typeof(CoinComponent), typeof(PlayerDataComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // The dismiss effect is wired only when a prefab is assigned, and it is played only for
        // items whose State is Released.
        if (DismissParticlePrefab != null)
        {
            EventSystem.OnEvent<DismissDecorationEvent>()
                .Select(e => e.Target)
                .Where(item => item.State.Value == DecorationState.Released)
                .Subscribe(item =>
                {
                    var particle = Instantiate(DismissParticlePrefab);
                    particle.transform.position = item.transform.position;
                    // The clone is destroyed after the particle system's main duration in seconds,
                    // so one-shot effects do not pile up.
                    Destroy(particle.gameObject, particle.main.duration);
                }).AddTo(Disposer);
        }

        DecorationItems.OnAdd().Subscribe(entity =>
        {
            var item = entity.GetComponent<DecorationItemComponent>();
            var animator = entity.GetComponent<Animator>();

            // This subscription is nested inside the item handler, so every item gets its own set
            // of three subscriptions for each coin entity.
            Coins.OnAdd().Subscribe(coinsEntity =>
            {
                var coin = coinsEntity.GetComponent<CoinComponent>();

                // The level and coin handlers below skip inactive animators. Re-checking on enable
                // picks up any change that happened while the item was hidden.
                item.OnEnableAsObservable()
                    .Subscribe(_ =>
                    {
                        if (item.ItemLevel <= GameData.PlayerLevel.Value && item.Price <= coin.Amount.Value)
                        {
                            animator.Play(AnimatorParameters.Afford, 0);
                        }
                        else
                        {
                            animator.Play(AnimatorParameters.CannotAfford, 0);
                        }
                    })
                    .AddTo(Disposer).AddTo(item.Disposer).AddTo(coin.Disposer);

                GameData.PlayerLevel.DistinctUntilChanged().Subscribe(level =>
                    {
                        // Changes that arrive while the object is inactive are ignored here and
                        // handled by the enable subscription above.
                        if (!animator.gameObject.activeInHierarchy) return;

                        if (item.ItemLevel <= level && item.Price <= coin.Amount.Value)
                        {
                            animator.Play(AnimatorParameters.Afford, 0);
                        }
                        else
                        {
                            animator.Play(AnimatorParameters.CannotAfford, 0);
                        }
                    }).AddTo(Disposer).AddTo(item.Disposer).AddTo(coin.Disposer);

                coin.Amount.DistinctUntilChanged().Subscribe(price =>
                    {
                        if (!animator.gameObject.activeInHierarchy) return;

                        // Example: with price 50, item level 3, player level 3 and 40 coins, the
                        // item shows CannotAfford. When the coins reach 60 it switches to Afford.
                        if (item.Price <= price && item.ItemLevel <= GameData.PlayerLevel.Value)
                        {
                            animator.Play(AnimatorParameters.Afford, 0);
                        }
                        else
                        {
                            animator.Play(AnimatorParameters.CannotAfford, 0);
                        }
                    }).AddTo(Disposer).AddTo(item.Disposer).AddTo(coin.Disposer);
            }).AddTo(Disposer).AddTo(item.Disposer);
        }).AddTo(Disposer);
    }
}
