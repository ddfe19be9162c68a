/*
 * Applies a device performance tier to Unity quality settings and removes scene objects meant for
 * higher tiers. Each distinct Performance value sets the quality level and texture limit from
 * StaticVariables, checks every DevicePerformance entity and unloads unused assets.
 * QualityLevelEvent changes the tier, and entities added later are checked against the current
 * tier.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

/// <summary>
/// A non-generic subclass so that Unity can serialize the property and show it in the inspector.
/// </summary>
[Serializable]
public class DevicePerformanceReactiveProperty : ReactiveProperty<DevicePerformance>
{
    public DevicePerformanceReactiveProperty()
    {
    }

    public DevicePerformanceReactiveProperty(DevicePerformance initialValue) : base(initialValue)
    {
    }
}

public class QualitySettingsSystem : SystemBehaviour
{
    private float width;
    private float height;
    private float k = 0;

    [SerializeField, Range(96f, 480f)]
    private float targetDPI = 240f;

    public DevicePerformanceReactiveProperty Performance;
    private IGroup DevicePerformanceEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DevicePerformanceEntities = CreateGroup(typeof(ViewComponent), typeof(DevicePerformanceComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Optimize GameObject on each available DevicePerformanceType
        Performance.DistinctUntilChanged()
            .Subscribe((performance) =>
            {
                int level = StaticVariables.QualityLevels[performance];
                int textureLimit = StaticVariables.TextureLimits[performance];

                QualitySettings.SetQualityLevel(level);
                QualitySettings.masterTextureLimit = textureLimit;

                (DevicePerformanceEntities.Entities).ForEachRun(e => OptimizeEntity(e, performance));

                Resources.UnloadUnusedAssets();
            })
            .AddTo(Disposer);


        // Update tier
        EventSystem.OnEvent<QualityLevelEvent>().Subscribe((e) =>
        {
            // Levels other than 0, 1 or 2 leave the tier unchanged.
            if (e.Level == 2)
            {
                Performance.Value = DevicePerformance.Medium;
            }
            else if (e.Level == 1)
            {
                Performance.Value = DevicePerformance.Low;
            }
            else if (e.Level == 0)
            {
                Performance.Value = DevicePerformance.VeryLow;
            }
        }).AddTo(Disposer);


        // First evaluation
        DevicePerformanceEntities.OnAdd().Subscribe(entity =>
        {
            OptimizeEntity(entity, Performance.Value);
        }).AddTo(Disposer);

        // Set after all subscriptions exist, so the device's tier is applied to the entities
        // already present.
        Performance.Value = Devices.Performance;
    }

    void OptimizeEntity(IEntity entity, DevicePerformance performance)
    {
        // Compares the enum values in declaration order, and removes an entity that needs a tier
        // above the current one.
        var isVisible = entity.GetComponent<DevicePerformanceComponent>().Performance <= performance;

        if (!isVisible)
        {
            // Destruction is permanent: raising the tier later does not bring the object back.
            UnityEngine.Object.Destroy(entity.GetComponent<ViewComponent>().Transforms[0].gameObject);
        }
    }
}
