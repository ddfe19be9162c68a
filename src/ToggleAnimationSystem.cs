/*
 * Mirrors a named stage toggle into an animator bool. For each entity with ToggleAnimation and
 * Animator components, it asks the injected StageToggleEntities for the toggle named by
 * ToggleName, then sets the Trigger bool on each change of isOn. The bool is true exactly when
 * isOn equals the component's IsOn, so IsOn decides whether the animation follows the toggle or
 * its inverse. Both subscriptions end with the system's or the component's disposer.
 */
using AlphaECS;
using UniRx;
using UnityEngine;
using Zenject;

public class ToggleAnimationSystem : AlphaECS.Unity.SystemBehaviour
{
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    
    private IGroup toggleAnimationGroup;
    
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        toggleAnimationGroup = CreateGroup(typeof(ToggleAnimationComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        toggleAnimationGroup
            .OnAdd()
            .Subscribe(entity =>
            {
                var toggleAnimation = entity.GetComponent<ToggleAnimationComponent>();
                var animator = entity.GetComponent<Animator>();
                StageToggleEntities
                    .GetStageToggleAsync(toggleAnimation.ToggleName, true)
                    .Subscribe(toggle =>
                    {
                        // DistinctUntilChanged sets the bool only on real flips. For example, with
                        // IsOn false, isOn turning true sets the bool to false.
                        toggle.isOn.DistinctUntilChanged()
                            .Subscribe(b =>
                            {
                                if (b == toggleAnimation.IsOn)
                                {
                                    animator.SetBool(toggleAnimation.Trigger, true);
                                }
                                else
                                {
                                    animator.SetBool(toggleAnimation.Trigger, false);
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(toggleAnimation.Disposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(toggleAnimation.Disposer);
            }).AddTo(Disposer);
    }
}
