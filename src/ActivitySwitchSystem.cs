/*
 * For each entity that has an activity switch, a view and a stage toggle, this copies the toggle's
 * isOn value onto the active state of the view's first transform, optionally after a delay in
 * seconds. One frame after the entity joins the group, it also turns an inactive toggle object on
 * for one frame and then off again. Every subscription is added both to the system's Disposer and
 * to the entity's view or toggle Disposer, so it ends when either one is disposed.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using UniRx;
using Zenject;

public class ActivitySwitchSystem : SystemBehaviour
{
    private IGroup switches;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        switches = CreateGroup(
           typeof(ActivitySwitchComponent),
           typeof(ViewComponent),
           typeof(StageToggle)
       );

    }

    public override void OnEnable()
    {
        base.OnEnable();
        switches.OnAdd()
            .Subscribe(entity =>
            {
                var viewComponent = entity.GetComponent<ViewComponent>();
                var activitySwitch = entity.GetComponent<ActivitySwitchComponent>();
                // Only the first transform of the view is switched; any other entries in
                // Transforms are left alone.
                var targetTransform = viewComponent.Transforms[0];
                var toggle = entity.GetComponent<StageToggle>();
                
                toggle.isOn
                    .DistinctUntilChanged()
                    .Where(_ => viewComponent != null && targetTransform != null)
                    .Subscribe(b =>
                    {
                        // A Delay of zero or less applies the new state at once, while a Delay of
                        // 1.5 calls SetActive 1.5 seconds later. Pending timers are not cancelled,
                        // so two quick changes each fire after their own delay.
                        if (activitySwitch.Delay > 0)
                        {
                            Observable.Timer(TimeSpan.FromSeconds(activitySwitch.Delay))
                                .Subscribe(_ =>
                                {
                                    targetTransform.gameObject.SetActive(b);
                                })
                                .AddTo(Disposer)
                                .AddTo(viewComponent.Disposer);
                        }
                        else
                        {
                            targetTransform.gameObject.SetActive(b);
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);

                Observable.NextFrame()
                    .Subscribe(_ =>
                    {
                        var isOn = toggle.gameObject.activeSelf;

                        // A toggle object that starts inactive is enabled for one frame and
                        // disabled again on the next frame; an active toggle is not touched.
                        if (!isOn)
                        {
                            toggle.gameObject.SetActive(true);
                            Observable.NextFrame()
                            .Subscribe(__ =>
                            {
                                toggle.gameObject.SetActive(false);
                            })
                            .AddTo(Disposer)
                            .AddTo(toggle.Disposer);
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(toggle.Disposer);
            })
            .AddTo(Disposer);
    }
}
