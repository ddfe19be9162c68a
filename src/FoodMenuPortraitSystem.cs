/*
 * Manages character portraits on the food menu. For each food menu entity, each new customer from
 * the customer stream rebuilds the portrait preference so that only that customer's portrait
 * activates and every other character's deactivates, and the preference is published one frame
 * later. Each portrait starts at a hide point and follows the selected recipe every frame. It
 * returns to the hide point when ordering ends or a page turns. A local disposer shared by these
 * handlers keeps at most one follow loop per portrait.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class FoodMenuPortraitSystem : SystemBehaviour
{
    #region Fields
    private IGroup FoodMenuEntities;
    private IGroup CharacterPortraits;
    private IGroup Characters;

    public EnablerPreferenceReactiveProperty EnablablePortraits;

    /// <summary>
    /// Portraits are parked at this position while hidden.
    /// </summary>
    private Vector3 HidePoint = new Vector3(100, 100, 100);
    #endregion
    #region Properties
    [Inject]
    StreamSystem StreamSystem { get; set; }
    #endregion
    #region Public methods
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        FoodMenuEntities = CreateGroup(typeof(FoodMenuComponent));
        CharacterPortraits = CreateGroup(typeof(CharacterPortraitComponent));
        Characters = CreateGroup(typeof(ViewComponent), typeof(CharacterComponent), typeof(EaterComponent), typeof(WalkerComponent), typeof(CustomerComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        FoodMenuEntities.OnAdd().Subscribe(entity =>
        {
            var foodMenu = entity.GetComponent<FoodMenuComponent>();
            // A zero min/max delay range passed to every command built below.
            var delayMinMax = Vector2.zero;

            StreamSystem.CustomerStream.DistinctUntilChanged().Subscribe(e =>
            {
                var customer = e.GetComponent<CharacterComponent>();
                // The shared command list is cleared first, so commands from the previous customer
                // do not accumulate.
                EnablablePortraits.Value.Enablables.Clear();

                var id = customer.ID;
                // Each CharacterID name is parsed as an EnablableType, so every CharacterID needs
                // a same-named EnablableType, or Enum.Parse throws.
                foreach (var characterID in (CharacterID[])Enum.GetValues(typeof(CharacterID)))
                {
                    if (characterID != id)
                        EnablablePortraits.Value.Enablables.Add(new EnablableCommand((EnablableType)Enum.Parse(typeof(EnablableType), characterID.AsString()), AnimatorCommands.Deactivating, delayMinMax));
                }
                // The customer's activation comes last. For example, with characters A, B and C
                // and customer B, the list is A deactivating, C deactivating, B activating.
                EnablablePortraits.Value.Enablables.Add(new EnablableCommand((EnablableType)Enum.Parse(typeof(EnablableType), id.AsString()), AnimatorCommands.Activating, delayMinMax));

                // Publishes the same property whose list was just rebuilt.
                Observable.TimerFrame(1).Subscribe(l => EventSystem.Publish<EnablerPreferenceChangedEvent>(new EnablerPreferenceChangedEvent(EnablablePortraits))).AddTo(Disposer).AddTo(foodMenu.Disposer);
            }).AddTo(Disposer).AddTo(foodMenu.Disposer);

            CharacterPortraits.OnAdd().Subscribe(cp =>
            {
                var characterPortrait = cp.GetComponent<CharacterPortraitComponent>();
                characterPortrait.transform.position = HidePoint;
                // Holds the current follow subscription and stays null until the first selection.
                var disposer = default(IDisposable);
                EventSystem.OnEvent<RecipeSelectedEvent>().Subscribe(evt =>
                {
                    // Stops the previous follow so that two per-frame loops never move the same
                    // portrait.
                    if (disposer != null)
                        disposer.Dispose();

                    // The offset is read once per selection from the nearest
                    // RecipeContainerComponent on the selected recipe or its parents.
                    var offset = evt.SelectedRecipe.GetComponentInParent<RecipeContainerComponent>().CharacterPortraitOffset;
                    disposer = Observable.EveryUpdate().Subscribe(_ =>
                    {
                        // The position is recomputed every frame, so the portrait keeps up if the
                        // recipe moves.
                        characterPortrait.transform.position = evt.SelectedRecipe.position + offset;
                    }).AddTo(characterPortrait.Disposer).AddTo(Disposer);
                }).AddTo(Disposer).AddTo(foodMenu.Disposer).AddTo(characterPortrait.Disposer);

                // Hides the portrait when IsOrdering changes to false or a FoodMenuPageTurnedEvent
                // arrives.
                foodMenu.IsOrdering.DistinctUntilChanged().Where(b => !b).Select(_ => true)
                    .Merge(EventSystem.OnEvent<FoodMenuPageTurnedEvent>().Select(_ => true))
                    .Subscribe(_ =>
                    {
                        if (disposer != null)
                            disposer.Dispose();

                        // The follow loop is stopped before the move, so it cannot pull the
                        // portrait back next frame.
                        characterPortrait.transform.position = HidePoint;
                    }).AddTo(Disposer).AddTo(foodMenu.Disposer).AddTo(characterPortrait.Disposer);
            }).AddTo(Disposer).AddTo(foodMenu.Disposer);
        }).AddTo(Disposer);
    }
    #endregion
}
