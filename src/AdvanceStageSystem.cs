/*
 * Wires each stage panel's Next and Serving buttons so that pressing either one moves the shared
 * stage navigation to its next configured stage. For every entity holding a StagePanelComponent,
 * CanvasGroup and StageToggle, a click turns the button on and enables the input blocker. A true
 * value from either button, or a FinishedEatingDishEvent or FinishedKneadingDoughEvent, advances
 * CurrentStage, and on the following frame both buttons and the blocker are reset. When the
 * panel's exit toggle turns on, either Next or Serving is shown, depending on whether the current
 * stage is the second-to-last configured entry.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

/// <summary>
/// Behaviour for switching to the next stage when the next or serving button is pressed.
/// </summary>
public class AdvanceStageSystem : SystemBehaviour
{
    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    IGroup stagePanels;

    const int DelaySecond = 3;
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Only entities that have all three component types join this group. OnEnable depends on
        // it, so Initialize has to run first.
        stagePanels = CreateGroup(typeof(StagePanelComponent), typeof(CanvasGroup), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        stagePanels.OnAdd().Subscribe(entity =>
        {
            var stagePanel = entity.GetComponent<StagePanelComponent>();
            var stageExitToggle = entity.GetComponent<StageToggle>();

            // Each toggle stream passes only real changes, as both true and false. The two
            // finished events always map to true, so either of them advances the stage just as a
            // button press does.
            var emitNextButtonChange = stagePanel.Next.isOn.DistinctUntilChanged()
                .Merge(stagePanel.Serving.isOn.DistinctUntilChanged())
                .Merge(EventSystem.OnEvent<FinishedEatingDishEvent>().Select(_ => true))
                .Merge(EventSystem.OnEvent<FinishedKneadingDoughEvent>().Select(_ => true));

            stagePanel.Next
                .OnPointerClickAsObservable()
                .Subscribe(_ =>
                {
                    // Turning IsOn on is what feeds emitNextButtonChange. The blocker then holds
                    // back further input until the reset on the next frame.
                    stagePanel.Next.IsOn = true;
                    stagePanel.InputBlocker.enabled = true;
                }
                )
                .AddTo(Disposer)
                .AddTo(stagePanel.Disposer)
                .AddTo(stagePanel.Next.Disposer);

            stagePanel.Serving
            .OnPointerClickAsObservable()
            .Subscribe(_ =>
            {
                stagePanel.Serving.IsOn = true;
                stagePanel.InputBlocker.enabled = true;
            }
                )
            .AddTo(Disposer)
            .AddTo(stagePanel.Disposer)
            .AddTo(stagePanel.Serving.Disposer);

            // The handler looks for the entry in Preference.Stages that matches CurrentStage on
            // both Step and Stage. It moves to the entry after it, or wraps to (Step.None,
            // Stage.Stage1) after the last one. With stages [A, B, C], a current B becomes C and a
            // current C wraps. If nothing matches, CurrentStage stays unchanged.
            emitNextButtonChange.Where(b => true == b)
                .Subscribe(useless =>
                {
                    var stageNavigationComponent = StageNavigationEntities.CurrentStageNavigationComponent;
                    if (stageNavigationComponent != null && stageNavigationComponent.Preference != null)
                        for (int index = 0; index < stageNavigationComponent.Preference.Stages.Count; index++)
                        {
                            if (stageNavigationComponent.Preference.Stages[index].Step == stageNavigationComponent.CurrentStage.Value.Step)
                            {
                                if (stageNavigationComponent.Preference.Stages[index].Stage == stageNavigationComponent.CurrentStage.Value.Stage)
                                {
                                    if (index + 1 < stageNavigationComponent.Preference.Stages.Count)
                                        stageNavigationComponent.CurrentStage.Value =
                                            new StepStage(
                                                stageNavigationComponent.Preference.Stages[index + 1].Step,
                                                stageNavigationComponent.Preference.Stages[index + 1].Stage);
                                    else
                                        stageNavigationComponent.CurrentStage.Value =
                                            new StepStage(Step.None, Stage.Stage1);
                                    break;
                                }
                            }
                        }

                    // The buttons are set back to false one frame later. That way
                    // DistinctUntilChanged sees a false between two presses, and the next press
                    // can emit true again.
                    Observable.NextFrame().Subscribe(_ =>
                    {
                        stagePanel.Next.IsOn = false;
                        stagePanel.Serving.IsOn = false;
                        stagePanel.InputBlocker.enabled = false;
                    }
                    ).AddTo(Disposer)
                    .AddTo(stagePanel.Disposer);
                }
                ).AddTo(Disposer)
                .AddTo(stagePanel.Disposer);

            stageExitToggle.isOn.DistinctUntilChanged().Where(b => true == b && null != StageNavigationEntities.CurrentStageNavigationComponent)
                .Subscribe(_ =>
                {
                    var preferences = StageNavigationEntities.CurrentStageNavigationComponent.Preference;
                    // This entry is the one before the final entry. Preference.Stages must hold at
                    // least two entries, or the index falls out of range.
                    var lastSimulationStepBeforeResult = preferences.Stages[preferences.Stages.Count - 2];
                    var stepStageReactiveProperty = StageNavigationEntities.CurrentStepStage;

                    stagePanel.Next.gameObject.SetActive(!(stepStageReactiveProperty.Value.Step == lastSimulationStepBeforeResult.Step && stepStageReactiveProperty.Value.Stage == lastSimulationStepBeforeResult.Stage));
                    stagePanel.Serving.gameObject.SetActive((stepStageReactiveProperty.Value.Step == lastSimulationStepBeforeResult.Step && stepStageReactiveProperty.Value.Stage == lastSimulationStepBeforeResult.Stage));
                }
                ).AddTo(Disposer).AddTo(stagePanel.Disposer);
        }).AddTo(Disposer);
    }
}
