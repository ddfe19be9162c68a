/*
 * Keeps a player's coin balance in PlayerPrefs, animates the on-screen coin count toward each new
 * balance, and gathers loose collectable coins on a click or when a character enters a restaurant.
 * When a saved-coin entity is added, its balance is loaded. Each later change is written back,
 * published as an added or removed event, and tweened into CoinText. Collecting marks every
 * collectable coin as collected, which adds its amount to every saved-coin entity, then sends the
 * coins toward TweenTarget with a staggered spin. Click handling needs a camera entity, so coins
 * added before the first camera wait for one.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class CoinSystem : SystemBehaviour
{
    [Inject] public CameraEntities Cameras { get; set; }

    public Text CoinText;
    public float TextUpdateSpeed = 0.05f;
    public float TweenInterval = 0.1f;
    public float TweenDuration = 0.4f;

    /// <summary>
    /// The value currently shown, kept as a float so the tween can step through fractions; one
    /// value is shared by every saved-coin entity.
    /// </summary>
    private float DisplayScore;
    private Tween TextTween;

    public RectTransform TweenTarget;
    public Ease EaseType;

    private IGroup collectableCoins;
    private IGroup savedCoins;

    private readonly TimeSpan destroyDelay = StaticVariables.TS_0_5;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        collectableCoins = CreateGroup(typeof(ViewComponent), typeof(CoinComponent), typeof(CollectableItemComponent));
        savedCoins = CreateGroup(typeof(ViewComponent), typeof(CoinComponent), typeof(PlayerDataComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        savedCoins.OnAdd().Subscribe(entity =>
        {
            var coin = entity.GetComponent<CoinComponent>();
            var player = entity.GetComponent<PlayerDataComponent>();
            // Captured per saved-coin entity and reassigned on each change; because consecutive
            // pairs always differ, one branch below always sets it before the tween uses it.
            var textUpdateSpeed = 0.0f;

            // The key is the player ID followed by PlayerKeys.Coins; Unity's GetInt returns 0 when
            // the key was never written.
            coin.Amount.Value = PlayerPrefs.GetInt(player.PlayerID + PlayerKeys.Coins);

            // Snaps the display to the loaded balance with no tween.
            DisplayScore = coin.Amount.Value;
            CoinText.text = ((int)DisplayScore).AsString();

            // Pairwise emits only from the second distinct value on, so loading the balance is
            // neither written back nor announced.
            coin.Amount.DistinctUntilChanged().Pairwise().Subscribe(amountPair =>
            {
                PlayerPrefs.SetInt(player.PlayerID + PlayerKeys.Coins, amountPair.Current);

                int removedCoins;
                int totalCoins;

                if (amountPair.Current < amountPair.Previous)
                {
                    removedCoins = amountPair.Previous - amountPair.Current;
                    textUpdateSpeed = TextUpdateSpeed;

                    EventSystem.Publish(new CoinsRemovedEvent(removedCoins));
                }
                else if (amountPair.Current > amountPair.Previous)
                {
                    totalCoins = amountPair.Current - amountPair.Previous;
                    textUpdateSpeed = TweenInterval;

                    EventSystem.Publish(new CoinsAddedEvent(totalCoins));
                }

                // Measured from the value on screen, which may still be mid-tween: shown 10 rising
                // to 15 gives 5 × TweenInterval 0.1 = 0.5 s; 15 falling to 10 gives 5 ×
                // TextUpdateSpeed 0.05 = 0.25 s.
                var diff = Mathf.Abs(DisplayScore - amountPair.Current);
                var updateTime = textUpdateSpeed * diff;

                TextTween = DOTween.To(() => DisplayScore, x => DisplayScore = x, amountPair.Current, updateTime)
                    .SetEase(Ease.Linear)
                    .OnUpdate(() =>
                    {
                        // Skips the write when the text component is missing.
                        if (CoinText != null && CoinText.text != null)
                        {
                            CoinText.text = ((int)DisplayScore).AsString();
                        }
                    })
                    .OnComplete(() =>
                    {
                        if (CoinText != null && CoinText.text != null)
                        {
                            // Ends on the exact amount, because the cast during the tween
                            // truncates toward zero.
                            CoinText.text = amountPair.Current.AsString();
                        }
                    });
            })
            .AddTo(Disposer)
            .AddTo(coin.Disposer);
        })
        .AddTo(Disposer);

        // Setting zero passes through the change pipeline above, so the reset is saved, published
        // as a removal and tweened down.
        EventSystem.OnEvent<ResetDataEvent>().Subscribe(_ =>
        {
            foreach (var savedCoin in savedCoins.Entities)
            {
                var savedCoinComponent = savedCoin.GetComponent<CoinComponent>();
                savedCoinComponent.Amount.Value = 0;
            }
        })
        .AddTo(Disposer);

        EventSystem.OnEvent<CharacterEnteredRestaurantEvent>().Subscribe(evt =>
        {
            CollectCoins();
        })
        .AddTo(Disposer);

        // Each coin waits until a camera exists, then is wired once with the latest camera.
        var latestCamera = Cameras.OnAdd().Replay(1);
        // Connect starts the replay, so a coin added after a camera still receives the most recent
        // one.
        latestCamera.Connect().AddTo(Disposer);
        // Each coin waits for one camera value and is then wired once; the projected result exists
        // only so that the chain runs.
        collectableCoins.OnAdd().SelectMany(entity => latestCamera.Take(1), (entity, cameraEntity) =>
        {
            var view = entity.GetComponent<ViewComponent>();
            var coin = entity.GetComponent<CoinComponent>();
            var collectableItem = entity.GetComponent<CollectableItemComponent>();
            var camera = cameraEntity.GetComponent<CameraComponent>();

            var selfTransform = view.Transforms[0];

            selfTransform.OnPointerClickAsObservable().Where(_ =>
            {
                // Ignores clicks on coins already collected and clicks made while the camera is
                // not idle.
                return !collectableItem.IsCollected.Value && camera.State.Value == CameraState.Idle;
            })
            .Subscribe(_ =>
            {
                CollectCoins();
            })
            .AddTo(Disposer)
            .AddTo(view.Disposer);

            // Credits a coin only on a false-to-true change, so collecting it again adds nothing.
            collectableItem.IsCollected.DistinctUntilChanged().Where(b => b).Subscribe(b =>
            {
                foreach (var savedCoin in savedCoins.Entities)
                {
                    var savedCoinComponent = savedCoin.GetComponent<CoinComponent>();
                    savedCoinComponent.Amount.Value += coin.Amount.Value;
                }
            })
            .AddTo(Disposer)
            .AddTo(view.Disposer);

            // The result only exists to drive the subscription.
            return true;

        }).Subscribe()
        .AddTo(Disposer);
    }

    private void CollectCoins()
    {
        // The query is lazy, so each Count() and the loop below enumerate the group again.
        var coinItems = collectableCoins.Entities.Select(e => e.GetComponent<CollectableItemComponent>());

        if (coinItems == null || coinItems.Count() <= 0)
        {
            return;
        }

        // Orders by world height, highest first.
        coinItems = coinItems.OrderByDescending(s => s.transform.position.y);

        foreach (var coinItem in coinItems)
        {
            // Coins that are already collected are set again here; the DistinctUntilChanged above
            // keeps them from being credited twice.
            coinItem.IsCollected.Value = true;
        }

        collectableCoins.Entities.ToArray().DOMove(TweenTarget.transform, TweenDuration, TweenInterval, null, disposer: Disposer);

        // Delay is index × TweenDuration: with 0.4, the third coin starts its 0.2 s spin at 0.8 s.
        for (var coin = 0; coin < collectableCoins.Entities.Count(); coin++)
        {
            var selfView = collectableCoins.Entities[coin].GetComponent<ViewComponent>();
            var selfTransform = selfView.Transforms[0];

            selfTransform.DOLocalRotate(selfTransform.localEulerAngles + new Vector3(360, 0, 0), TweenDuration * 0.5f, RotateMode.FastBeyond360)
                .SetDelay(coin * TweenDuration);
        }

        // Reports how many coins were gathered, together with the timings used for the movement.
        EventSystem.Publish(new CoinsCollectedEvent(coinItems.Count(), TweenDuration, TweenInterval));
    }
}
