/*
 * Periodically sets a random integer on an Animator parameter for each entity that has both an
 * Animator and a ParameterRandomizer. Each entity's timer first fires after the randomizer's Delay
 * and then repeats every Interval.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class AnimatorParameterRandomizationSystem : SystemBehaviour
{
    IGroup ParameterRandomizers;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        ParameterRandomizers = CreateGroup(typeof(Animator), typeof(ParameterRandomizer));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Setup waits one frame, then rechecks that the randomizer is still present, since it may
        // have been removed in that frame.
        ParameterRandomizers.OnAdd().DelayFrame(1).Subscribe(entity => {
            if (!entity.HasComponent<ParameterRandomizer>()) {
                return;
            }
            var animator = entity.GetComponent<Animator>();
            var parameterRandomizer = entity.GetComponent<ParameterRandomizer>();
            var paramterHash = Animator.StringToHash(parameterRandomizer.ParameterName);
            var delay = TimeSpan.FromSeconds(parameterRandomizer.Delay);
            var interval = TimeSpan.FromSeconds(parameterRandomizer.Interval);
            // Ticks are skipped while this system's own GameObject is inactive; the timer is
            // disposed by whichever of the system or the randomizer is disposed first.
            Observable.Timer(delay, interval).Where(_ => gameObject.activeSelf).Subscribe(_ => {
                // With integer bounds, Unity's Random.Range excludes MaxValue.
                var rand = UnityEngine.Random.Range(parameterRandomizer.Range.MinValue, parameterRandomizer.Range.MaxValue);
                animator.SetInteger(paramterHash, rand);
            }).AddTo(Disposer).AddTo(parameterRandomizer.Disposer);
        }).AddTo(Disposer);
    }
}
