/*
 * Plays the menu pick sound on recipe selection by turning each RecipeSelectedEvent into an
 * AudioEvent with event name "menu/pick" and play type Play. The subscription lives until the
 * system's Disposer is disposed.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

public class FoodMenuAudioSystem : SystemBehaviour
{
    #region Public methods
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        EventSystem.OnEvent<RecipeSelectedEvent>().Subscribe(_ =>
            EventSystem.Publish(new AudioEvent
            {
                EventName = "menu/pick",
                Options = new AudioOptions
                {
                    PlayType = PlayType.Play
                }
            })).AddTo(Disposer);
    }
    #endregion
}
