/*
 * Turns eaten food into customer affection scores, a persisted player score and a player level,
 * and drives the score text, affection slider and bar from them. Each FoodEatenEvent scores one
 * bite and adds it to the eater's FoodEaten list. Each FinishedEatingDishEvent scores those lists
 * as a whole, adds the results to the global score, and then clears the lists. Every score change
 * is saved, mapped to a level through the MaxScores thresholds, and animated on screen. Level
 * changes are pushed to every Michelin star entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AffectionSystem : SystemBehaviour
{
    [Inject]
    private StreamSystem StreamSystem;
    public Slider AffectionSlider;
    public RectTransform AffectionBarTransform;
    public Text ScoreText;
    public float AffectionBarSizeChangeFactor = 60f;
    public float TextUpdateSpeed = 0.05f;

    [Inject]
    private GameDataSystem GameData { get; set; }
    /// <summary>
    /// Level thresholds indexed by level: a score at or above MaxScores[i] qualifies for level i,
    /// so 0–0 is level 0, 1–49 level 1, 50–99 level 2 and 100 level 3.
    /// </summary>
    private readonly int[] MaxScores = { 0, 1, 50, 100 };

    /// <summary>
    /// Score currently shown by the tween; it lags behind GameData.Score while the animation runs.
    /// </summary>
    private float DisplayScore;
    private Tween TextTween;

    IGroup michelinStars, seats;
    [Inject] SeatedCustomers seatedCustomers {get;set;}

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        michelinStars = CreateGroup(typeof(MichelinStarComponent));
        seats = CreateGroup(typeof(SeatComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Intialize initial stars based on level
        michelinStars.OnAdd().Subscribe(entity => {
            var ratingComponent = entity.GetComponent<MichelinStarComponent>();
            ratingComponent.Amount.Value = GameData.PlayerLevel.Value;
        }).AddTo(Disposer);

        // StartWith pushes the current level at once, so existing stars are set on enable and not
        // only on the next change.
        GameData.PlayerLevel.DistinctUntilChanged().StartWith(GameData.PlayerLevel.Value).Subscribe(value => {
            // Update rating value based on level
            foreach (var michelinStar in michelinStars.Entities) {
                var ratingComponent = michelinStar.GetComponent<MichelinStarComponent>();
                ratingComponent.Amount.Value = value;
            }
        }).AddTo(Disposer);

        UpdateBar(GameData.PlayerLevel.Value);

        // The bar is resized only once the award sequence reaches its UIExplosion stage, not at
        // the moment the level changes.
        StreamSystem.MichelinStarAwardStream.Where(evt => evt.Progress == AwardProgress.UIExplosion).Subscribe(_ => {
            UpdateBar(GameData.PlayerLevel.Value);
        }).AddTo(Disposer);

        GameData.Score.DistinctUntilChanged().StartWith(GameData.Score.Value).Subscribe(value => {
            PlayerPrefs.SetInt(PlayerKeys.Score, value);

            //if score goes higher than max, should move to the next level
            if (GameData.PlayerLevel.Value >= MaxScores.Length)
            {
	            return;
            }

            // Each threshold the score reaches overwrites newLevel, so the result is the highest
            // qualifying index, e.g. 60 passes 0, 1 and 50 but not 100, giving level 2; the level
            // can also drop when the score falls.
            var newLevel = GameData.PlayerLevel.Value;
            
            for (var i = 0; i < MaxScores.Length; i++)
            {
                if (value >= MaxScores[i])
                {
                    newLevel = i;
                }
            }

            GameData.PlayerLevel.Value = newLevel;

            if (TextTween != null) {
                // Passing false stops the old tween without running its OnComplete, so the new
                // tween starts from wherever DisplayScore was left.
                TextTween.Kill(false);
            }

            var change = Mathf.Abs(DisplayScore - value);

            // Duration grows with the gap, so counting speed stays constant: going from 10 to 30
            // with TextUpdateSpeed 0.05 takes 20 × 0.05 = 1 second.
            TextTween = DOTween.To(()=> DisplayScore, x=> DisplayScore = x, value, TextUpdateSpeed * change)
                .SetEase(Ease.Linear);
            TextTween.OnUpdate(()=> 
            {
                if (ScoreText != null && ScoreText.text != null) {
                    ScoreText.text = ((int) DisplayScore).AsString();
                }
                if (AffectionSlider != null)
                {
                    AffectionSlider.value = (int) DisplayScore;
                }
            });
            TextTween.OnComplete(() => 
            {
                if (ScoreText != null && ScoreText.text != null) {
                    // The exact target is written at the end, because OnUpdate truncates the float
                    // and may never show the final value.
                    ScoreText.text = value.AsString();
                }
                if (AffectionSlider != null)
                {
                    AffectionSlider.value = value;
                }
            });
        }).AddTo(Disposer);

        EventSystem.OnEvent<FoodEatenEvent>().Subscribe(e => {
            var foodPartEntity = e.Food.GetComponent<EntityBehaviour>().Entity;
            var eater = e.Character.GetComponent<EaterComponent>();
            // Score for this single bite; it only sets the current mood, while the total is
            // updated when the dish is finished.
            var score = ComputeScore(e.Character, foodPartEntity);
            eater.CurrentAffectionLevel.Value = score;
            DishComponent dish = foodPartEntity.GetComponent<DishPartComponent>().ParentDish;
            eater.SpicyLevel = dish.SpicyLevel.Value;
            eater.PepperLevel = dish.PepperLevel.Value;
            eater.SourLevel = dish.SourLevel.Value;
            eater.SaltyLevel = dish.SaltyLevel.Value;

            // Collected bites are scored together in the FinishedEatingDishEvent handler and
            // cleared there afterwards.
            eater.FoodEaten.Add(foodPartEntity);
        }).AddTo(Disposer);

        EventSystem.OnEvent<FinishedEatingDishEvent>().Subscribe(evt => {
            var totalScore = 0;
            seatedCustomers.Entities.ForEachRun(characterEntity => {
                var eater = characterEntity.GetComponent<EaterComponent>();
                var character = characterEntity.GetComponent<CharacterComponent>();
                // Each seated customer's whole meal is scored as one set, so a parent dish shared
                // by several bites is counted once.
                eater.TotalAffectionLevel.Value += ComputeScore(characterEntity, eater.FoodEaten.ToArray());
                totalScore += ComputeScore(characterEntity, eater.FoodEaten.ToArray());
            });
            foreach (var seat in seats.Entities) {
                var seatComponent = seat.GetComponent<SeatComponent>();
                if (seatComponent.CustomerTransform == null) {
                    continue;
                }
                var eater = seatComponent.CustomerTransform.GetComponent<EaterComponent>();
                // Hearts and the star sound play only for customers who ate something and whose
                // running total reached at least 6.
                if (seatComponent.CustomerTransform != null && eater.TotalAffectionLevel.Value >= 6 && eater.FoodEaten != null && eater.FoodEaten.Count > 0)
                {
                    seatComponent.HeartParticles.Play();
                    EventSystem.Publish(new AudioEvent{EventName = "starXP", Options = new AudioOptions{PlayType = PlayType.Play}});
                }
            }
            if (totalScore < 0) {
                totalScore = 0;
            }
            // The sum of all customers' meal scores is added to the global score, kept within
            // 1–100, so this path never sets level 0.
            GameData.Score.Value = Mathf.Clamp(GameData.Score.Value + totalScore, 1, 100);
            // Clearing comes last because the heart check above reads FoodEaten.Count.
            seatedCustomers.Entities.ForEachRun(characterEntity => {
                var eater = characterEntity.GetComponent<EaterComponent>();
                eater.FoodEaten.Clear();
            });
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Starts from 6 and adds 0.7 per liked food type present, subtracts 0.7 per disliked type,
    /// subtracts 0.6 per food type with a heatable at least half burnt, and adds 0.8 per dish
    /// seasoned with every level below 8. The sum is then snapped to 4, 6 or 8.
    /// </summary>
    int ComputeScore(IEntity characterEntity, params IEntity[] dishPartEntities)
    {
        var score = 6f;
        var character = characterEntity.GetComponent<CharacterComponent>();
        var eater = characterEntity.GetComponent<EaterComponent>();
        var dishEntities = dishPartEntities.Select(e => e.GetComponent<DishPartComponent>().ParentDish)
            .Distinct();
        
        var ingredientTransforms = dishEntities.SelectMany(dc => dc.Ingredients.Where(t => t != null));

        var foodTypeElements = ingredientTransforms.SelectMany(t => t.GetComponentsInChildren<FoodTypeComponent>(true))
            .GroupBy(ftc => ftc.Type).Select(x => x.Key).ToList();
        var foodTypeCollections = ingredientTransforms.SelectMany(t => t.GetComponentsInChildren<FoodTypeCollection>(true))
            .SelectMany(ftc => ftc.FoodTypes).GroupBy(ft => ft).Select(x => x.Key).ToList();
        var foodTypes = foodTypeElements;
        foodTypes.AddRange(foodTypeCollections);
        // Food types come from both single FoodTypeComponents and FoodTypeCollections; duplicates
        // are removed so each type counts once toward likes and dislikes.
        foodTypes = foodTypes.GroupBy(ft => ft).Select(x => x.Key).ToList();

        var heatables = ingredientTransforms.SelectMany(t => t.GetComponentsInChildren<HeatableComponent>(true))
            .Where(h => h.gameObject.GetComponent<FoodTypeComponent>() != null)
            .GroupBy(h => h.gameObject.GetComponent<FoodTypeComponent>().Type);


        character.FoodLikes.ForEachRun(foodType => {
            if (foodTypes.Any(ft => ft == foodType)) {
                score += 0.7f;
            }
        });

        character.FoodDislikes.ForEachRun(foodType => {
            if (foodTypes.Any(ft => ft == foodType))
            {
                score -= 0.7f;
            }
        });

        heatables.ForEachRun(heatableGroup => {
            if (heatableGroup.Any(h => h.BurntPercent.Value >= 0.5f)) {
                score -= 0.6f;
            }
        });

        dishEntities.ForEachRun(dish =>
        {
            if (dish.SpicyLevel.Value > 0 || dish.PepperLevel.Value > 0 || dish.SourLevel.Value > 0 || dish.SaltyLevel.Value > 0)
            {
                if (dish.SpicyLevel.Value < 8 && dish.PepperLevel.Value < 8 && dish.SourLevel.Value < 8 && dish.SaltyLevel.Value < 8)
                {
                    score += 0.8f;
                }
            }
        });

       

        // Example: one like plus one burnt type gives 6 + 0.7 − 0.6 = 6.1, which becomes 6; two
        // likes give 7.4, which becomes 8; one dislike gives 5.3, which becomes 4.
        if (score < 5.4f)
        {
            score = 4f;
        }
        else if (score >= 5.4f && score < 6.6f)
        {
            score = 6f;
        }
        else if (score >= 6.6f)
        {
            score = 8f;
        }
        return (int)score;
    }

    private void UpdateBar(int value)
    {

        // The slider's maximum is the next level's threshold, e.g. level 1 gives 50; level 2 and
        // above use the last threshold, 100.
        if (value + 1 > (MaxScores.Length - 1))
        {
            AffectionSlider.maxValue = MaxScores[MaxScores.Length - 1];
        }
        else
        {
            AffectionSlider.maxValue = MaxScores[value + 1];
        }

        var rectBotLeft = AffectionBarTransform.LeftBottom();
        var rectTopRight = AffectionBarTransform.RightTop();
        // The bar narrows as the level rises: level 0 gives a factor of 2/3, so the width is 40 at
        // the default factor of 60; level 1 gives 20; level 2 and above give 0.
        var factorChange = Mathf.InverseLerp((MaxScores.Length - 1), 0, value + 1);
        AffectionBarTransform.SetRect(rectBotLeft.x, rectBotLeft.y, AffectionBarSizeChangeFactor * factorChange, rectTopRight.y);
    }
}
