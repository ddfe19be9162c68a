/*
 * Describes, for each step and stage, which camera is used and, for each target camera, which
 * panels are switched on in its transitioning and idle states. The list is hidden from the default
 * inspector. The constructors seed each new step with one target for the step's camera, and each
 * target with two empty behaviours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "CustomPreferences/StagePreference")]
public class StagePreference : ScriptableObject
{
    [HideInInspector]
    public List<StageStep> Stages = new List<StageStep>();

    [Serializable]
    public struct StageTarget
    {
        public bool Foldout;
        public StageCamera Camera;
        public List<StageBehaviour> Behaviours;

        /// <summary>
        /// Creates exactly two behaviours, Transitioning first and then Idle, each with an empty
        /// operation list.
        /// </summary>
        public StageTarget(StageCamera Camera)
        {
            this.Foldout = false;

            this.Camera = Camera;
            this.Behaviours = new List<StageBehaviour>();

            this.Behaviours.Add(
                new StageBehaviour()
                {
                    State = CameraState.Transitioning,
                    Operations = new List<StageElement>(),
                }
            );
            this.Behaviours.Add(
                new StageBehaviour()
                {
                    State = CameraState.Idle,
                    Operations = new List<StageElement>(),
                }
            );
        }
    }

    [Serializable]
    public struct StageStep
    {
        public bool Foldout;
        public Step Step;
        public Stage Stage;
        public StageCamera Camera;
        public List<StageTarget> Targets;

        /// <summary>
        /// Set to 1 by the constructor; a default-constructed struct has 0 instead.
        /// </summary>
        public int UndoStages;

        public StageStep(Step Step, Stage Stage)
        {
            this.Foldout = false;
            this.Step = Step;
            this.Stage = Stage;
            // StageCamera is a struct, so the target added below keeps its own copy, and later
            // changes to this Camera do not reach it.
            this.Camera = new StageCamera();
            this.Targets = new List<StageTarget>();

            this.Targets.Add(new StageTarget(this.Camera));

            this.UndoStages = 1;
        }
    }

    [Serializable]
    public struct StageBehaviour
    {
        public bool Foldout;
        public CameraState State;
        public List<StageElement> Operations;
    }

    [Serializable]
    public struct StageCamera
    {
        public CameraTargetTag Name;
    }

    [Serializable]
    public struct StageElement
    {
        public bool isOn;
        public PanelTags Name;
        public string customName;
    }
}
