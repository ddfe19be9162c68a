/*
 * Shows, hides and drives an undo (back) button for each entity that has both a BackComponent and
 * a StageToggle. For each such entity it listens to recipe progression events, pizza-baked events,
 * the undo panel and pointer input on the button's toggle, and sends every show or hide through
 * SetBackButtonNavigationPanelActive. Turning the button's toggle on runs an undo that moves stage
 * navigation back by the matching entry's UndoStages count, blocks input until the camera is idle,
 * and resets the toggle on the next frame. Per-entity subscriptions go to both the system's
 * Disposer and the BackComponent's Disposer, so they end when either is disposed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using Zenject;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine.EventSystems;
public class GoBackSystem : AlphaECS.Unity.SystemBehaviour
{
    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    /// <summary>
    /// Public field, so Unity serializes it and it can be assigned in the inspector; opening or
    /// closing this panel hides or re-shows the back button.
    /// </summary>
    public StageToggle UndoPanel;

    private IGroup GoBackEntities;

    [Inject]
    StreamSystem StreamSystem { get; set; }

    /// <summary>
    /// Holds only the pending deferred show made by SetBackButtonNavigationPanelActive. One
    /// instance is shared by all back-button entities, so a later call for any entity cancels it.
    /// </summary>
    private CompositeDisposable BackButtonNavigationPanelDisposer = new CompositeDisposable();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        this.GoBackEntities = CreateGroup(typeof(BackComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        this.GoBackEntities.OnAdd().Subscribe(entity => {
            var backComponent = entity.GetComponent<BackComponent>();
            var toggle = entity.GetComponent<StageToggle>();
            var state = new StepStage(Step.None, Stage.Stage1);
            // False while a pizza recipe is in Step3 past Stage1; the undo-panel subscription
            // below ignores panel changes in that case.
            bool isAssociatedWithUndo = true;
            // These two values come from the previous progression event and are overwritten at the
            // end of each event. The checks therefore compare the current event with the last one.
            var previousTargetTag = CameraTargetTag.Overview;
            var previousState = new StepStage(Step.None, Stage.Stage1);
            this.StreamSystem.ProgressionStream.Subscribe(e => {
                isAssociatedWithUndo = !(e.RecipeName == RecipeType.Pizza && e.State.Step == Step.Step3 && e.State.Stage > Stage.Stage1);
                if (toggle.IsOn)
                {
                    // Disable the back button immediately when new step occurs
                    if (e.State.Step != previousState.Step || e.State.Stage != previousState.Stage) 
                        SetBackButtonNavigationPanelActive(backComponent, toggle, false);
                    // Disable the back button when the camera starts moving to a different target.
                    else if (e.CameraState == CameraState.Transitioning && !e.CameraTargetTag.Equals(previousTargetTag)) {
                        if (e.State.Step > state.Step || (e.State.Step == state.Step && e.State.Stage > state.Stage)) {
                            SetBackButtonNavigationPanelActive(backComponent, toggle, false);
                        }
                    }
                }
                // Showing waits until the camera is idle. Pizza Step3 beyond Stage1 hides the
                // button; any other step except None, Step2, Step4 and pizza Step3 Stage3 may show
                // it.
                if (e.CameraState == CameraState.Idle)
                {
                    if (e.RecipeName == RecipeType.Pizza && e.State.Step == Step.Step3 && e.State.Stage > Stage.Stage1) {
                        SetBackButtonNavigationPanelActive(backComponent, toggle, false);
                    }
                    else if (e.State.Step != Step.None && e.State.Step != Step.Step2 && e.State.Step != Step.Step4 && !(e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3 && e.RecipeName == RecipeType.Pizza)) {
                        // Make the back button appear when a step is not the starting or ending step.
                        if (e.State.Step > state.Step || (e.State.Step == state.Step && e.State.Stage > state.Stage))
                        {
                            SetBackButtonNavigationPanelActive(backComponent, toggle, true);
                        }
                    }
                }
                
                previousState = e.State;
                previousTargetTag = e.CameraTargetTag;
            }).AddTo(Disposer).AddTo(backComponent.Disposer);
            
            // A baked pizza hides the button whatever the current step.
            EventSystem.OnEvent<PizzaBakedEvent>().Subscribe(_ => SetBackButtonNavigationPanelActive(backComponent, toggle, false)).AddTo(Disposer).AddTo(backComponent.Disposer);

            // A click asks for an undo only when none is running and exactly one touch is active.
            // Setting IsOn fires the isOn subscription further down.
            backComponent.Toggle.OnPointerClickAsObservable()
                             .Where(_ => !backComponent.IsUndoing.Value && Input.touchCount == 1)
                             .Subscribe(_ => backComponent.Toggle.IsOn = true).AddTo(Disposer).AddTo(backComponent.Disposer);
            // The input blocker goes up on press, so nothing else takes input while the button is
            // held.
            backComponent.Toggle.OnPointerDownAsObservable()
                         .Subscribe(_ => backComponent.InputBlocker.enabled = true).AddTo(Disposer).AddTo(backComponent.Disposer);
            // Unity raises pointer-up before the click in the same frame, so this runs at end of
            // frame. If the click did not turn the toggle on, the blocker is released here;
            // otherwise the undo releases it later.
            backComponent.Toggle.OnPointerUpAsObservable()
                         .ObserveOn(Scheduler.MainThreadEndOfFrame)
                         .Subscribe(_ => {
                if (!backComponent.Toggle.isOn.Value) {
                    backComponent.InputBlocker.enabled = false;
                }
            }).AddTo(Disposer).AddTo(backComponent.Disposer);

            // Opening the undo panel hides the back button, and closing it re-shows the button
            // only in Step3. This subscription is tied to the system's Disposer alone.
            UndoPanel.isOn.DistinctUntilChanged()
                .Where(_ => isAssociatedWithUndo)
                .Subscribe(isOn => {
                    if (isOn)
                    {
                        SetBackButtonNavigationPanelActive(backComponent, toggle, false);
                    }
                    else if (StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step3)
                    {
                        SetBackButtonNavigationPanelActive(backComponent, toggle, true);
                    }
            }).AddTo(Disposer);

            // Finds the Preference.Stages entry that matches the current step and stage, then
            // moves CurrentStage back by that entry's UndoStages. For example, an entry at index 3
            // with UndoStages 2 selects index 1. Without a navigation component or preference
            // nothing moves, but the blocker is still handled.
            Action undo = () => {
                backComponent.InputBlocker.enabled = true;
                var currentStageNavigationComponent = StageNavigationEntities.CurrentStageNavigationComponent;
                if(currentStageNavigationComponent != null && currentStageNavigationComponent.Preference != null) {
                        for (int i = 0; i < currentStageNavigationComponent.Preference.Stages.Count; i++) {
                            var step = currentStageNavigationComponent.Preference.Stages[i];
                            if (step.Step == currentStageNavigationComponent.CurrentStage.Value.Step) {
                                var stageStep = currentStageNavigationComponent.Preference.Stages[i];
                                if (stageStep.Stage == currentStageNavigationComponent.CurrentStage.Value.Stage) {
                                    var undoSteps =  currentStageNavigationComponent.Preference.Stages[i].UndoStages;
                                    currentStageNavigationComponent.CurrentStage.Value = new StepStage(currentStageNavigationComponent.Preference.Stages[i - undoSteps].Step, currentStageNavigationComponent.Preference.Stages[i - undoSteps].Stage);
                                    break;
                                }
                            }
                        }
                    }
                // Disable input blocker once the step has undone.
                this.StreamSystem.CameraStream
                    .Where(cc => cc.State.Value == CameraState.Idle)
                    .FirstOrDefault()
                    .Subscribe(_1 => backComponent.InputBlocker.enabled = false).AddTo(Disposer).AddTo(backComponent.Disposer);
                // Resetting a frame later lets the DistinctUntilChanged below see false before the
                // next true, so a later click can run undo again.
                Observable.NextFrame().Subscribe(_ => backComponent.Toggle.IsOn = false).AddTo(Disposer).AddTo(backComponent.Disposer);
            };
            // Runs undo only when the toggle changes from off to on.
            backComponent.Toggle.isOn.DistinctUntilChanged().Where(b=>b).Subscribe(b => {
                undo();
            }).AddTo(Disposer).AddTo(backComponent.Disposer);
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Clears any pending deferred show first, so an earlier show request cannot override this call
    /// later. A show requested during an undo hides the toggle and turns it on the first time
    /// IsUndoing becomes false; every other request sets IsOn directly.
    /// </summary>
    private void SetBackButtonNavigationPanelActive(BackComponent backComponent, StageToggle toggle, bool isOn) {
        BackButtonNavigationPanelDisposer.Clear();
        if (isOn && backComponent.IsUndoing.Value)
        {
            toggle.IsOn = false;
            backComponent.IsUndoing.DistinctUntilChanged()
                .Where(b => !b)
                .FirstOrDefault()
                .Subscribe(_ => toggle.IsOn = true).AddTo(Disposer).AddTo(BackButtonNavigationPanelDisposer).AddTo(backComponent.Disposer).AddTo(toggle.Disposer);
        }
        else
        {
            toggle.IsOn = isOn;
        }
    }

}
