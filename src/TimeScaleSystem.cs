/*
 * Registers as a system but only calls the base initialization and enabling, creating no groups or
 * subscriptions of its own.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;

public class TimeScaleSystem : SystemBehaviour
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable() { base.OnEnable(); }
}
