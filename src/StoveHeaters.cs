/*
 * Groups heater entities according to cookware components found on the same object, checking again
 * each time the heater's heat type changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using UniRx;

public class StoveHeaters : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(HeaterComponent)
        };

        Predicates.Add(e =>
        {
            var heaterComponent = e.GetComponent<HeaterComponent>();
            // Each distinct heat-type value re-runs the component lookups. The value passed on is
            // whether a pan, wok pan, pot or deep fryer component is present on the heater's
            // object.
            return heaterComponent.HeatType
                .DistinctUntilChanged()
                .Select(ht => ht == HeatType.Boil
                              || ht == HeatType.Deepfry
                              || ht == HeatType.DeepfryPot
                              || ht == HeatType.Fry
                              || ht == HeatType.Steam)
                .Select(_ =>
                    heaterComponent.GetComponent<PanComponent>() != null
                    || heaterComponent.GetComponent<WokPanComponent>() != null
                    || heaterComponent.GetComponent<PotComponent>() != null
                    || heaterComponent.GetComponent<DeepFryerComponent>() != null
                ).ToReactiveProperty();
        });

        base.Initialize(eventSystem, poolManager);
    }
}
