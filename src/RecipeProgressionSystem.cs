/*
 * Keeps each recipe's level in step with the player's level and unlocks recipe items once that
 * level reaches their requirement. Player level changes are written into every recipe's
 * LevelUpComponent, and newly added recipes start from the current level. Each recipe item waits
 * for the first recipe with the same RecipeName and then recomputes its IsUnlocked from that
 * recipe's level. When the item has an InteractableComponent, IsUnlocked is mirrored into
 * IsInteractable.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using Zenject;

public static class RecipeKeys
{
    public static string Level = "Level";
}

public class RecipeProgressionSystem : SystemBehaviour
{
    [Inject]
    GameDataSystem GameDataSystem;

    IGroup recipes;
    IGroup recipeItems;
    IGroup recipeMenuItems;

    public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize (eventSystem, poolManager, groupFactory);

        recipes = CreateGroup (typeof(LevelUpComponent), typeof(RecipeTagComponent), typeof(PlayerDataComponent));
        recipeItems = CreateGroup (typeof(ViewComponent), typeof(RecipeTagComponent), typeof(LevelRequirementComponent), typeof(UnlockableComponent));
    }

    public override void OnEnable ()
    {
        base.OnEnable ();

        GameDataSystem
            .PlayerLevel
            .DistinctUntilChanged ()
            .Subscribe (level => {

            // Pushes the new level into every recipe currently in the group; recipes added later
            // get it from the OnAdd handler below.
            recipes.Entities.ForEachRun (e => {
                e.GetComponent <LevelUpComponent> ().Level.Value = level;
            });

        })
        .AddTo (Disposer);
        
        recipes
            .OnAdd ()
            .Subscribe (entity => {
            
            var recipe = entity.GetComponent <LevelUpComponent> ();
            var player = entity.GetComponent <PlayerDataComponent> ();

            recipe.Level.Value = GameDataSystem.PlayerLevel.Value;

        })
        .AddTo (Disposer);
        
        // Each item is handled one frame after it joins the group.
        recipeItems
            .OnAdd ()
            .DelayFrame (1)
            .Subscribe (entity => {

            var view = entity.GetComponent <ViewComponent> ();
            var recipeType = entity.GetComponent <RecipeTagComponent> ();
            var levelRequirement = entity.GetComponent <LevelRequirementComponent> ();
            var unlockable = entity.GetComponent <UnlockableComponent> ();
            var interactable = entity.GetComponent <InteractableComponent> ();

            // InteractableComponent is optional, so items without one only change their unlock
            // state.
            if (interactable != null) {
                unlockable
                .IsUnlocked
                .DistinctUntilChanged ()
                .StartWith (unlockable.IsUnlocked.Value)
                .Subscribe (isUnlocked => {
                    interactable.IsInteractable.Value = isUnlocked;
                })
                .AddTo (Disposer);
            }

            // Takes only the first matching recipe the group reports. FirstOrDefault then
            // completes the wait, so later recipes with the same name are not bound.
            recipes
                .OnAdd ()
                .Where (e => e.GetComponent <RecipeTagComponent> ().RecipeName == recipeType.RecipeName)
                .FirstOrDefault ()
                .Subscribe (e => {

                var levelUp = e.GetComponent <LevelUpComponent> ();

                levelUp
                    .Level
                    .DistinctUntilChanged ()
                    .StartWith (levelUp.Level.Value)
                    .Subscribe (level => { 
                        // For example, with RequiredLevel 3, level 2 leaves the item locked, level
                        // 3 or above unlocks it, and a later drop below 3 locks it again.
                        unlockable.IsUnlocked.Value = level >= levelRequirement.RequiredLevel;
                    })
                    .AddTo (Disposer)
                    .AddTo (view.Disposer)
                    .AddTo (levelUp.Disposer);

            })
            .AddTo (Disposer)
            .AddTo (view.Disposer);

        }).AddTo (Disposer);
    }
}
