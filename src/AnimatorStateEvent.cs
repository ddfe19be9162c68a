using UnityEngine;

/// <summary>
/// Published by PublishState when an animator enters or leaves a state or state machine; PathHash
/// is the full-path hash of that state and State says which of the two happened.
/// </summary>
public class AnimatorStateEvent
{
    public Animator Animator;
    public int PathHash;
    public AnimatorStateInfo StateInfo;
    public int LayerIndex;
    public AnimatorState State;

    public AnimatorStateEvent(Animator animator, int pathHash, AnimatorStateInfo stateInfo, int layerIndex, AnimatorState state)
    {
        Animator = animator;
        PathHash = pathHash;
        StateInfo = stateInfo;
        LayerIndex = layerIndex;
        State = state;
    }
}
