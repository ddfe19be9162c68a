/*
 * Adds each condiment's spicy, pepper, sour and salty levels to every dish that exists when the
 * condiment is added. Five frames after the condiment object is destroyed, it takes the same
 * amounts back off those dishes. The event handler's closure captures both the amounts and the
 * dish list, so the removal matches the addition even if dishes join later.
 */
using System.Linq;
using AlphaECS;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using AlphaECS.Unity;
using Zenject;

public class DishSpicingSystem : SystemBehaviour
{
    IGroup Dishes;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory); Dishes = CreateGroup(typeof(DishComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        this.EventSystem.OnEvent<CondimentAddedRecord>()
          .Subscribe(e =>
        {
            
        var condiment = e.Target;

        if (condiment == null) {
            return;
        }

        // A missing flavour component counts as 0. A condiment with only a SaltyComponent of level
        // 2 adds 2 to salty and nothing else.
        var spicyLevel = condiment.GetComponent<SpicyComponent>() != null ? condiment.GetComponent<SpicyComponent>().Level : 0;
        var pepperLevel = condiment.GetComponent<PepperComponent>() != null ? condiment.GetComponent<PepperComponent>().Level : 0;
        var sourLevel = condiment.GetComponent<SourComponent>() != null ? condiment.GetComponent<SourComponent>().Level : 0;
        var saltyLevel = condiment.GetComponent<SaltyComponent>() != null ? condiment.GetComponent<SaltyComponent>().Level : 0;

        // The dishes are listed now, so removal runs over the ones that got the seasoning.
        var dishComponents = Dishes.Entities.Select(e2 => e2.GetComponent<DishComponent>()).ToList();
        dishComponents.ForEachRun(dc => 
        {
            AddSpices(dc, spicyLevel, pepperLevel, sourLevel, saltyLevel);    
        });

        condiment.OnDestroyAsObservable().DelayFrame(5).Subscribe(_ =>
        {
            // Skipped while the application is quitting, so no levels change during shutdown.
            if (EcsApplication.IsQuitting) {
                return;
            }
            dishComponents.ForEachRun(dc => 
            {
                RemoveSpices(dc , spicyLevel, pepperLevel, sourLevel, saltyLevel);    
            });
        }).AddTo(Disposer);

        }).AddTo(Disposer);
    }

    private void AddSpices(DishComponent dc, int spicyLevel, int pepperLevel, int sourLevel, int saltyLevel) {
        dc.SpicyLevel.Value += spicyLevel;
        dc.PepperLevel.Value += pepperLevel;
        dc.SourLevel.Value += sourLevel;
        dc.SaltyLevel.Value += saltyLevel;
    }

    /// <summary>
    /// Mirrors AddSpices with the same amounts. A dish at spicy 4 that received 3 goes from 7 back
    /// to 4.
    /// </summary>
    private void RemoveSpices(DishComponent dc, int spicyLevel, int pepperLevel, int sourLevel, int saltyLevel) {
        dc.SpicyLevel.Value -= spicyLevel;
        dc.PepperLevel.Value -= pepperLevel;
        dc.SourLevel.Value -= sourLevel;
        dc.SaltyLevel.Value -= saltyLevel;
    }
}
