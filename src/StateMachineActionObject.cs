/*
 * Bundles an Animator, its state info, layer index, path hash and state.
 */
using UnityEngine;

public struct StateMachineActionObject
{
	public Animator Animator;
	public AnimatorStateInfo StateInfo;
	public int LayerIndex;
	public int PathHash;
	public AnimatorState State;
}
