/*
 * Tracks entities that have navigation and recipe tag components, and keeps one shared current
 * step and stage across them. When a member's CurrentStage changes to a pair that differs from the
 * shared one, that member becomes current, the shared value updates, and a StepStageChangedEvent
 * carrying its recipe name is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using UniRx;
using UnityEngine;

public class StageNavigationEntities : Group
{
    public StageNavigationEvent CurrentStageEvent;
    
    /// <summary>
    /// Starts at Step.None in Stage1, so a member emitting exactly that pair publishes nothing.
    /// </summary>
    public StepStageReactiveProperty CurrentStepStage = new StepStageReactiveProperty(new StepStage(Step.None, Stage.Stage1));
    
    public StageNavigationComponent CurrentStageNavigationComponent { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(StageNavigationComponent),
            typeof(RecipeTagComponent)
        };

        base.Initialize(eventSystem, poolManager);

        OnAdd().Subscribe(entity =>
        {
            var stageNavigation = entity.GetComponent<StageNavigationComponent>();
            var recipeTag = entity.GetComponent<RecipeTagComponent>();

            // The subscription is added to both the group's and the component's disposer, so
            // disposing either one ends it.
            stageNavigation.CurrentStage
                .DistinctUntilChanged()
                .Subscribe(stepStage =>
                {
                    // Compares fields, not objects: a new StepStage with the same Step and Stage
                    // is ignored.
                    var shouldCallStageChange = CurrentStepStage.Value.Step != stepStage.Step
                                                || CurrentStepStage.Value.Stage != stepStage.Stage;

                    if (!shouldCallStageChange) return;

                    CurrentStageNavigationComponent = stageNavigation;
                    CurrentStepStage.Value = stepStage;

                    EventSystem.Publish(new StepStageChangedEvent(recipeTag.RecipeName, stepStage));
                })
                .AddTo(Disposer)
                .AddTo(stageNavigation.Disposer);
        }).AddTo(Disposer);
    }

    public IObservable<long> EveryUpdateUntilStageChanged()
    {
        // Captures the stage at call time; the stream completes on the first frame where the
        // shared step or stage differs.
        var state = CurrentStepStage.Value;
        return Observable
            .EveryUpdate()
            .TakeWhile(_ => state.Step == CurrentStepStage.Value.Step && state.Stage == CurrentStepStage.Value.Stage);
    }
    
}
