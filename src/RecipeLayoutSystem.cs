/*
 * Positions recipe cards on a food menu by paging through them with a shared index, and keeps the
 * page-turn buttons in step with that index. The serialized recipeIndex is the only shared state.
 * A maximizing food-menu preference resets it to zero, button clicks move it by whole pages, and
 * each recipe subscription reacts to it by snapping to an anchor or moving off screen. Anchors are
 * kept in a list ordered by their Index, so the slot a recipe lands in is its distance from the
 * current index. Subscriptions are tied to the system's Disposer and, where relevant, to the
 * recipe, food menu or button that owns them.
 */
using System;
using AlphaECS;
using System.Linq;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;

public class RecipeLayoutSystem : SystemBehaviour
{
    /// <summary>
    /// Starts at -1, so no recipe is placed until the first reset to zero. It is the index of the
    /// recipe shown in the first anchor.
    /// </summary>
    [SerializeField]
    private IntReactiveProperty recipeIndex = new IntReactiveProperty (-1);

    IGroup Recipes;
    IGroup TurnPageButtons;
    IGroup RecipeAnchors;
    IGroup FoodMenuEntities;

    public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize (eventSystem, poolManager, groupFactory);

        Recipes = CreateGroup (typeof(RecipeContainerComponent));
        TurnPageButtons = CreateGroup (typeof(FoodMenuTurnPageButton), typeof(Animator));
        RecipeAnchors = CreateGroup (typeof(RecipeAnchorComponent));
        FoodMenuEntities = CreateGroup (typeof(FoodMenuComponent));
    }

    public override void OnEnable ()
    {
        base.OnEnable ();

        // Shared by the recipe and anchor handlers below. It is reassigned when sorted, and the
        // lambdas capture the variable, so they always read the latest sorted list.
        var anchors = new System.Collections.Generic.List <RecipeAnchorComponent> ();
        var foodMenuTimer = TimeSpan.FromSeconds (1.5f);
        var offScreenPosition = new Vector3 (10.0f, 0.0f, 0.0f);

        EventSystem
            .OnEvent <EnablerPreferenceChangedEvent>()
            .Where (e => e.Preference.Value != null && e.Preference.Value.Enablables.Any (c => c.Type == EnablableType.FoodMenu &&
                                                                                               c.Command == AnimatorCommands.Maximizing))
            .Subscribe (e => {
                // Waits 1.5 seconds after the menu starts maximizing. It then forces a
                // notification, so recipes are laid out again even when the index is already 0.
                Observable
                        .Timer (foodMenuTimer)
                        .Subscribe (l => recipeIndex.SetValueAndForceNotify (0));
            })
            .AddTo (Disposer);

        FoodMenuEntities
            .OnAdd ()
            .Subscribe (entity => {
                
                var foodMenu = entity.GetComponent <FoodMenuComponent> ();

                // Subscribed inside each food menu's handler, so every recipe the group reports
                // gets its own pair of subscriptions bound to that menu.
                Recipes
                    .OnAdd ()
                    .Subscribe (rc => {

                    var recipe = rc.GetComponent <RecipeContainerComponent> ();

                    // Handle getting off screen at the beginning
                    foodMenu
                        .IsOrdering
                        .DistinctUntilChanged()
                        .Where (b => !b)
                        .Subscribe (_ => recipe.transform.position = offScreenPosition)
                        .AddTo (recipe.Disposer)
                        .AddTo (foodMenu.Disposer)
                        .AddTo (Disposer);

                    // Handle entering the view of the anchors
                    recipeIndex
                        .Where (_ => foodMenu.IsOrdering.Value)
                        .Subscribe (i => {

                            // Distance from the current index to this recipe. For example, with
                            // index 3 and 7 recipes, recipe 4 gives 1 and recipe 1 gives 7 + 1 - 3
                            // = 5.
                            var difference = 0;

                            if (recipe.Index >= i)
                                difference = recipe.Index - i;
                            else
                                difference = Recipes.Entities.Count + recipe.Index - i;

                            // Only recipes at or after the index, and within the anchor count, are
                            // placed. With 2 anchors and index 3, recipe 4 goes to anchors[1],
                            // while recipes 5 and 2 go off screen.
                            if (difference < anchors.Count && recipe.Index >= i) {
                                recipe.transform.position = anchors [difference].transform.position;
                                recipe.CharacterPortraitOffset = anchors [difference].CharacterPortraitOffset;
                            } else
                                recipe.transform.position = offScreenPosition;

                        })
                        .AddTo (recipe.Disposer)
                        .AddTo (foodMenu.Disposer)
                        .AddTo (Disposer);

                })
                .AddTo (Disposer)
                .AddTo (foodMenu.Disposer);
            
            })
            .AddTo (Disposer);

        TurnPageButtons
            .OnAdd ()
            .Subscribe (tpb => {
                
                var turnPageButton = tpb.GetComponent <FoodMenuTurnPageButton> ();
                var animator = tpb.GetComponent <Animator> ();

                // The starting enabled state is computed here without playing the animator. The
                // subscription below plays an animation only when this flag flips.
                var enable = false;

                // A click moves the index by PagesToTurn times the anchor count. For example,
                // index 0 with PagesToTurn 1 and 3 anchors targets 3; the button is enabled only
                // if that target is a valid recipe index.
                var targetPage = recipeIndex.Value + (turnPageButton.PagesToTurn * RecipeAnchors.Entities.Count);

                // A button is disabled when the target page starts before the first recipe or
                // past the last one.
                if (targetPage < 0 || targetPage >= Recipes.Entities.Count)
                    enable = false;
                else
                    enable = true;

                // DistinctUntilChanged ignores repeated values, and Skip(1) drops the value the
                // property emits on subscribe, which the code above has already handled.
                recipeIndex
                    .DistinctUntilChanged ()
                    .Skip (1)
                    .Subscribe (index => {

                    targetPage = index + (turnPageButton.PagesToTurn * RecipeAnchors.Entities.Count);

                    // With 7 recipes, a target of 7 or -3 disables the button and a target of 3
                    // enables it, each animation playing once per change of state.
                    if (targetPage < 0 || targetPage >= Recipes.Entities.Count) {
                        if (enable) {
                            animator.Play (EnablableStateHashes.Disabling, 0, 0);
                            enable = false;
                        }
                    } else {
                        if (!enable) {
                            animator.Play (EnablableStateHashes.Enabling, 0, 0);
                            enable = true;
                        }
                    }

                })
                .AddTo (turnPageButton.Disposer)
                .AddTo (Disposer);

                turnPageButton
                    .OnPointerClickAsObservable ()
                    .Subscribe (e => {
                        
                        // Clamped to 0 through the recipe count minus one. With 7 recipes and
                        // index 3, a turn of +6 lands on 6 rather than 9. The page-turned and
                        // "uiClick" audio events are published after the index changes.
                        recipeIndex.Value = Mathf.Clamp (recipeIndex.Value + (turnPageButton.PagesToTurn * RecipeAnchors.Entities.Count), 0, Recipes.Entities.Count - 1);
                        EventSystem.Publish (new FoodMenuPageTurnedEvent ());
                        EventSystem.Publish (new AudioEvent {
                            EventName = "uiClick",
                            Options = new AudioOptions {
                                PlayType = PlayType.Play,
                                PlayDuringFade = true
                            }
                        });

                    })
                    .AddTo (turnPageButton.Disposer)
                    .AddTo (Disposer);
               
            })
            .AddTo (Disposer);

        RecipeAnchors
            .OnAdd ()
            .Subscribe (rta => {

                var raComponent = rta.GetComponent <RecipeAnchorComponent> ();

                // Ignores a duplicate anchor and re-sorts by Index, so anchors[0] is the slot with
                // the lowest Index.
                if (!anchors.Contains (raComponent)) {
                    anchors.Add (raComponent);
                    anchors = anchors.OrderBy (a => a.Index.Value).ToList ();
                }

            })
            .AddTo (Disposer);

    }
}
