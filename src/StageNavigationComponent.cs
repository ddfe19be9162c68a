/*
 * Defines StepStage, a serializable pair of a Step and a Stage, and a reactive property type for
 * it. It also defines a component that holds a StagePreference and the current StepStage as a
 * reactive value.
 */
using AlphaECS.Unity;
using AlphaECS;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using System;

[Serializable]
public struct StepStage
{
    /// <summary>
    /// These attributes load data saved under the old lowercase names step and stage into the
    /// renamed fields.
    /// </summary>
    [FormerlySerializedAs("step")]
    public Step Step;
    [FormerlySerializedAs("stage")]
    public Stage Stage;

    public StepStage(Step step, Stage stage) {
        Step = step;
        Stage = stage;
    }
}

[Serializable]
public class StepStageReactiveProperty : ReactiveProperty<StepStage> {
    public StepStageReactiveProperty() { }
    public StepStageReactiveProperty(StepStage initialValue) : base(initialValue) { }
}

public class StageNavigationComponent : AlphaECS.Unity.ComponentBehaviour
{
    public StagePreference Preference;
    public StepStageReactiveProperty CurrentStage = new StepStageReactiveProperty();
}
