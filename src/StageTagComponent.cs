/*
 * Holds one StepStage value, hidden from the inspector.
 */
using AlphaECS;
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

public class StageTagComponent : AlphaECS.Unity.ComponentBehaviour
{
    [HideInInspector]
    public StepStage State;
}
