/*
 * Shows or hides game objects by step. Each object lists the steps it is active in; it is hidden
 * one frame after registration when the current step is not among them, and is switched on or off
 * on every StepStageChangedEvent. Subscriptions end with this system or the object's component.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using AlphaECS;
using System.Linq;
using System;
using Zenject;

public class StepActiveSystem : SystemBehaviour
{
    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    private IGroup stepActivatables;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        stepActivatables = CreateGroup(typeof(StepActivableComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        stepActivatables.OnAdd().Subscribe(entity =>
        {
            var stepActivatable = entity.GetComponent<StepActivableComponent>();

            // Read once at registration; later steps arrive only through StepStageChangedEvent.
            var stageNavigation = this.StageNavigationEntities.CurrentStageNavigationComponent;

            // If no navigation exists yet, or the current step is not one of the object's active
            // steps, the object is hidden on the next frame.
            if (stageNavigation == null || !stepActivatable.ActiveSteps.Contains(stageNavigation.CurrentStage.Value.Step))
            {
                // Deferred to the next frame, so the object stays active during the frame it
                // registers.
                Observable.NextFrame().Subscribe(_ =>
                {
                    stepActivatable.gameObject.SetActive(false);
                }).AddTo(Disposer).AddTo(stepActivatable.Disposer);
            }

            EventSystem.OnEvent<StepStageChangedEvent>().Subscribe(e =>
            {
                // The activeSelf checks skip SetActive calls that would change nothing.
                if (stepActivatable.ActiveSteps.Contains(e.State.Step))
                {
                    if (!stepActivatable.gameObject.activeSelf)
                    {
                        stepActivatable.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (stepActivatable.gameObject.activeSelf)
                    {
                        stepActivatable.gameObject.SetActive(false);
                    }
                }
            }).AddTo(Disposer).AddTo(stepActivatable.Disposer);
        }).AddTo(Disposer);
    }

}
