/*
 * Switches the food menu between interactable, non-interactable and hint states by setting
 * Interactable and publishing enabler preference events. The menu starts non-interactable on
 * enable, and that preference is published one frame later. For each food menu entity, a
 * ReadyToOrderEvent while the menu is closed makes it interactable. A RecipeOrderedEvent makes it
 * non-interactable again. Closing the menu while it is interactable publishes the hint preference.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using Zenject;

public class FoodMenuEnablerSystem : SystemBehaviour
{
    #region Fields
    public EnablerPreferenceReactiveProperty InteractablePreference;
    public EnablerPreferenceReactiveProperty NotInteractablePreference;
    public EnablerPreferenceReactiveProperty HintPreference;

    public InteractableComponent Interactable;

    private IGroup FoodMenuEntities;
    #endregion
    #region Properties
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    #endregion
    #region Public methods
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        FoodMenuEntities = CreateGroup(typeof(FoodMenuComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Interactable.IsInteractable.Value = false;

        Observable.TimerFrame(1).Subscribe(l =>
        {
            EventSystem.Publish<EnablerPreferenceChangedEvent>(new EnablerPreferenceChangedEvent(NotInteractablePreference));
        }).AddTo(Disposer);

        FoodMenuEntities.OnAdd().Subscribe(entity =>
        {
            var foodMenu = entity.GetComponent<FoodMenuComponent>();
            // Defaults to closed until IsClosed reports. The close handler and the ready-to-order
            // filter for this entity share this value.
            var isClosed = true;

            foodMenu.IsClosed.DistinctUntilChanged().Subscribe(b =>
            {
                isClosed = b;
                // The hint appears only on closing while interactable. Opening the menu updates
                // isClosed without publishing anything.
                if (isClosed && Interactable.IsInteractable.Value)
                {
                    EventSystem.Publish<EnablerPreferenceChangedEvent>(new EnablerPreferenceChangedEvent(HintPreference));
                }
            }).AddTo(Disposer).AddTo(foodMenu.Disposer);

            // A ready signal that arrives while the menu is open is dropped, not queued.
            EventSystem.OnEvent<ReadyToOrderEvent>().Where(_ => isClosed).Subscribe(evt =>
            {
                Interactable.IsInteractable.Value = true;
                EventSystem.Publish<EnablerPreferenceChangedEvent>(new EnablerPreferenceChangedEvent(InteractablePreference));
            }).AddTo(Disposer).AddTo(foodMenu.Disposer);

            // Unlike the ready handler, this one applies whether or not the menu is closed.
            EventSystem.OnEvent<RecipeOrderedEvent>().Subscribe(e =>
            {
                Interactable.IsInteractable.Value = false;
                EventSystem.Publish<EnablerPreferenceChangedEvent>(new EnablerPreferenceChangedEvent(NotInteractablePreference));
            }).AddTo(Disposer).AddTo(foodMenu.Disposer);
        }).AddTo(Disposer);
    }
    #endregion
}
