/*
 * Drives each heated entity's temperature toward a target with a DOTween tween that is rebuilt
 * whenever its heater intensity changes. Zero intensity cools it to 0, and any other intensity
 * heats it toward a level between 0.7 and 1.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.EventSystems;

public class TemperatureSystem : SystemBehaviour
{
    IGroup temperatureGroup;

    public TemperatureSystem() { }
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        temperatureGroup = CreateGroup(typeof(TemperatureComponent), typeof(HeaterComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        temperatureGroup.OnAdd().Subscribe(entity =>
        {
            var temperature = entity.GetComponent<TemperatureComponent>();
            var heater = entity.GetComponent<HeaterComponent>();
            var view = entity.GetComponent<ViewComponent>();
            // Holds the running tween across intensity changes; the previous one is killed first,
            // so two tweens never write the temperature at once.
            Tweener tempreatureTween = null;
            heater.HeatIntensity.DistinctUntilChanged().Subscribe(f =>
            {
                if (tempreatureTween != null) tempreatureTween.Kill();
                var temp = temperature.Temperature.Value;

                if (f == 0)
                {
                    tempreatureTween = DOTween.To(() => temp, x => temperature.Temperature.Value = Mathf.Clamp(x, 0, temperature.MaxTemperature), 0, temp / temperature.CoolingSpeed);
                }
                else
                {
                    // Target is 1 - clamp(3 - f/HeatConductivity, 0, 2)*0.15: a ratio of 1 or less
                    // gives 0.7, a ratio of 2 gives 0.85, and 3 or more gives 1.
                    tempreatureTween = DOTween.To(() => temp, x => temperature.Temperature.Value = Mathf.Clamp(x, 0, temperature.MaxTemperature), 1 - Mathf.Clamp(3 - f / heater.HeatConductivity, 0, 2) * 0.15f, (1 - temp) / (f * temperature.HeatingSpeed));
                }
            }).AddTo(Disposer).AddTo(view.Disposer);
        }).AddTo(Disposer);
    }
}
