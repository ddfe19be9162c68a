/*
 * Abstract asset whose Execute subclasses implement to act on the state machine context.
 */
using UnityEngine;
using DG.Tweening;

public abstract class DelegateAction : ScriptableObject
{
	public abstract void Execute(StateMachineActionObject smao);
}
