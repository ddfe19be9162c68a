/*
 * Keeps each camera pointed at the camera target that fits the current step and stage, and applies
 * per-stage toggle changes as the camera moves. Once the StagePanel toggle and a stage navigation
 * entity are both available, it waits for cameras. For each camera, stage changes pick and
 * force-set a target and switch the panel off. Later stage or camera state changes publish a
 * StageNavigationEvent and set the toggles listed in the stage preferences. The previous stages
 * and the fired flags live in closures shared by those subscriptions, and each subscription is
 * tied to this system's Disposer plus the disposers of the entities involved.
 */
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using AlphaECS;
using System.Linq;
using System;
using System.Collections.Generic;
using Zenject;

public class StageNavigationSystem : SystemBehaviour
{
    [Inject]
    public CameraEntities Cameras { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    /// <summary>
    /// Group of the entities that carry a CameraTarget; it is filled in Initialize and read
    /// whenever a stage change picks a target.
    /// </summary>
    private IGroup CameraTargets;
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        CameraTargets = CreateGroup(typeof(CameraTarget));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // CombineLatest runs the selector once both the panel toggle and a navigation entity have
        // arrived, and again whenever either source emits later; the selector only wires up
        // subscriptions, so its true result is discarded and the empty Subscribe just starts the
        // chain.
        this.StageToggleEntities.GetStageToggleAsync("StagePanel", firstOrDefault: true)
                                .CombineLatest(StageNavigationEntities.OnAdd(), (stagePanel, entity) =>
                                {
                                    var stageNavigation = entity.GetComponent<StageNavigationComponent>();

                                    // Drops repeated identical stages so target selection and
                                    // actions react only to real changes.
                                    var stageStream = stageNavigation.CurrentStage.DistinctUntilChanged();

                                    // Last stage handled by the target picker, starting as
                                    // default(StepStage); it is shared by every camera subscribed
                                    // for this navigation entity.
                                    var previousStepStage = default(StepStage);
                                    // Last stage handled by the action handler, used to tell a new
                                    // stage from a camera state change within the same stage.
                                    var previousActionStage = default(StepStage);
                                    var recipeType = entity.GetComponent<RecipeTagComponent>();

                                    //When the camera gets added follow the stage changes
                                    Cameras.OnAdd().Subscribe(cameraEntity =>
                                    {
                                        var cameraComponent = cameraEntity.GetComponent<CameraComponent>();

                                        // Camera state changes are ignored while the current step
                                        // is None; StartWith seeds a Transitioning value, which
                                        // the Skip(1) in the merge below then drops.
                                        var cameraStateStream = cameraComponent.State.DistinctUntilChanged()
                                            .Where(_ => stageNavigation.CurrentStage.Value.Step != Step.None)
                                            .StartWith(CameraState.Transitioning);

                                        //On camera and state changed switch the camera target
                                        stageStream.Subscribe(stepStage =>
                                        {
                                            // Preference entry for this step and stage; its Camera
                                            // name decides which target Type to look for.
                                            var info = stageNavigation.Preference.Stages.Where(y => y.Step == stepStage.Step && y.Stage == stepStage.Stage).FirstOrDefault();

                                            CameraTarget cameraTarget = null;
                                            IEnumerable<IEntity> entities;
                                            // Leaving Step3 at its default stage for an earlier
                                            // step selects the Overview target instead of the
                                            // preference's camera.
                                            if(previousStepStage.Step == Step.Step3 && previousStepStage.Stage == default(Stage) && stepStage.Step < previousStepStage.Step)
                                            {
                                                entities =        from e in CameraTargets.Entities
                                                                  where e.GetComponent<CameraTarget>().Type == CameraTargetTag.Overview
                                                                  select e;
                                            }
                                            else
                                            {
                                                // A target qualifies when its Type matches the
                                                // preference camera, any recipe tag names this
                                                // entity's recipe, and any stage tag lists both this
                                                // step and this stage; untagged targets match every
                                                // recipe and stage. Ordering puts stage-tagged
                                                // targets first, then recipe-tagged ones, so
                                                // FirstOrDefault takes the most specific: given an
                                                // untagged, a recipe-tagged and a stage-tagged
                                                // candidate, the stage-tagged one wins.
                                                entities =        from e in CameraTargets.Entities
                                                                  where e.GetComponent<CameraTarget>().Type.Equals(info.Camera.Name) && // If Recipe Specific
                                                                  (!e.HasComponent<RecipeTagComponent>() || (e.HasComponent<RecipeTagComponent>() && e.GetComponent<RecipeTagComponent>().RecipeName.Equals(recipeType.RecipeName))) &&
                                                                  (!e.HasComponent<StageTagComponent>() || (e.HasComponent<StageTagComponent>() && e.GetComponent<StageTagComponent>().State.Step.Contains(stepStage.Step) && e.GetComponent<StageTagComponent>().State.Stage.Contains(stepStage.Stage)))
                                                                  orderby e.HasComponent<StageTagComponent>() descending, e.HasComponent<RecipeTagComponent>() descending
                                                                  select e;
                                            }

                                            // Null when nothing qualifies, which later makes the
                                            // action handler return early.
                                            cameraTarget = (from e in entities
                                                            select e.GetComponent<CameraTarget>()).FirstOrDefault();

                                            // Forcing the notification republishes the target even
                                            // when it equals the current one, so listeners re-run
                                            // on every stage change.
                                            cameraComponent.CameraTarget.SetValueAndForceNotify(cameraTarget);

                                            //Disable the Panel
                                            stagePanel.IsOn = false;

                                            // Updated last so the Overview check above compares
                                            // against the stage being left.
                                            previousStepStage = stepStage;
                                        }).AddTo(Disposer).AddTo(stageNavigation.Disposer);

                                        // Each flag records that the actions for that camera state
                                        // already ran in the current stage; both reset when the
                                        // stage changes.
                                        var transitioningActionsFired = false;
                                        var idleActionsFired = false;
                                        // Holds the toggle subscriptions started for the current
                                        // stage; clearing it stops them.
                                        var actionsDisposer = new CompositeDisposable();
                                        // Skip(1) drops the first value of each source, so the
                                        // handler runs only on later stage or camera state
                                        // changes, and each run reads the current stage.
                                        Observable.Merge(stageStream.Skip(1).Select(_ => stageNavigation.CurrentStage.Value),
                                                         cameraStateStream.Skip(1).Select(_ => stageNavigation.CurrentStage.Value))
                                        .Subscribe(state =>
                                        {
                                            // This dereferences the current camera target, so
                                            // nothing runs while that target is null.
                                            if (cameraComponent.CameraTarget.Value == null)
                                            {
                                                return;
                                            }
                                            // The event is both stored on StageNavigationEntities
                                            // for later readers and published on the event system.
                                            this.StageNavigationEntities.CurrentStageEvent = new StageNavigationEvent(state, recipeType.RecipeName, cameraComponent.State.Value, cameraComponent.CameraTarget.Value, cameraComponent.CameraTarget.Value.Type);
                                            EventSystem.Publish(this.StageNavigationEntities.CurrentStageEvent);

                                            // A new step or stage, or step None, starts fresh: the
                                            // flags are reset and Clear disposes the toggle
                                            // subscriptions of the previous stage.
                                            if (state.Step != previousActionStage.Step || state.Stage != previousActionStage.Stage || state.Step == Step.None)
                                            {
                                                transitioningActionsFired = false;
                                                idleActionsFired = false;
                                                actionsDisposer.Clear();
                                            }

                                            //Now set Stages override if any
                                            //Filter Off the Current Stage Step For this Camera Position
                                            var stageStep = stageNavigation.Preference.Stages.Where(x => x.Step == state.Step && x.Stage == state.Stage).FirstOrDefault();
                                            // Stops when the matching preference entry has no
                                            // Targets list.
                                            if (stageStep.Targets == null)
                                            {
                                                return;
                                            }

                                            //See if there is a target for the Current Camera
                                            var targets = (from x in stageStep.Targets
                                                           where x.Camera.Name.Equals(cameraComponent.CameraTarget.Value.Type)
                                                           select x.Behaviours).ToArray();

                                            if (targets != null)
                                            {
                                                for (int xx = 0; xx < targets.Length; xx++)
                                                {
                                                    //Get the Current Targets for this Camera State
                                                    //Filter off the Current Camera State
                                                    for (int i = 0; i < targets[xx].Count; i++)
                                                    {
                                                        var list = targets[xx][i];

                                                        // Only behaviour entries for the camera's present
                                                        // state run.
                                                        if(list.State == cameraComponent.State.Value)
                                                        {
                                                            // Returning here ends the whole handler, skipping
                                                            // the remaining entries and the previousActionStage
                                                            // update.
                                                            if (cameraComponent.State.Value == CameraState.Transitioning && transitioningActionsFired)
                                                            {
                                                                return;
                                                            }

                                                            if(cameraComponent.State.Value == CameraState.Idle && idleActionsFired)
                                                            {
                                                                return;
                                                            }

                                                            //Step Through All Operations and apply any changes
                                                            for (int j = 0; j < list.Operations.Count; j++)
                                                            {
                                                                // Copy of j for the closure below; capturing j
                                                                // itself would leave a later callback reading the
                                                                // value j holds after the loop ends.
                                                                var index = j;
                                                                IObservable <StageToggle> toggleState = null;
                                                                // Custom operations look up the toggle by
                                                                // customName; the others use the name of their
                                                                // PanelTags value.
                                                                if (list.Operations[index].Name == PanelTags.Custom)
                                                                {
                                                                    toggleState = StageToggleEntities.GetStageToggleAsync(list.Operations[index].customName, firstOrDefault: true);
                                                                }
                                                                else
                                                                {
                                                                    toggleState = StageToggleEntities.GetStageToggleAsync(list.Operations[index].Name.AsString(), firstOrDefault: true);
                                                                }
                                                                toggleState.Subscribe(t=>
                                                                {
                                                                    // Forces the toggle to the operation's state and
                                                                    // notifies even if unchanged; because the
                                                                    // subscription lives in actionsDisposer, a toggle
                                                                    // that appears later in the same stage is still set.
                                                                    t.isOn.SetValueAndForceNotify(list.Operations[index].isOn);
                                                                }).AddTo(Disposer).AddTo(actionsDisposer);
                                                            }

                                                            if(cameraComponent.State.Value == CameraState.Transitioning)
                                                            {
                                                                transitioningActionsFired = true;
                                                            }

                                                            if (cameraComponent.State.Value == CameraState.Idle)
                                                            {
                                                                idleActionsFired = true;
                                                            }
                                                        }
                                                    }
                                                }

                                                // Set after every pass, so once a stage has been
                                                // handled, later Transitioning states in that stage
                                                // run no actions, even when no Transitioning entry
                                                // matched on the first pass.
                                                transitioningActionsFired = true;
                                            }


                                            // Recorded last so the next run can tell whether the
                                            // stage changed.
                                            previousActionStage = state;

                                        }).AddTo(Disposer).AddTo(cameraComponent.Disposer).AddTo(stageNavigation.Disposer).AddTo(stagePanel.Disposer);
                                    }).AddTo(Disposer).AddTo(stageNavigation.Disposer).AddTo(stagePanel.Disposer);
                                    return true;
                                }).Subscribe().AddTo(Disposer);


    }

}
