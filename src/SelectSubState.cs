/*
 * Writes a sub-state index into an integer animator parameter. The index is either random from 0
 * to ChildStates minus one or the next step of a wrapping counter. The parameter name is hashed
 * once in OnEnable.
 */
using UnityEngine;
using DG.Tweening;
using System;
[Serializable]
public class SelectSubState : StateMachineAction
{
	public int ChildStates;
	public string ParameterName;
	private int ParameterHash;
	public bool IsRandom;
	private int State;
	
	void OnEnable ()
	{
		ParameterHash = Animator.StringToHash(ParameterName);
	}
	
	public override void Execute (StateMachineActionObject smao)
	{
		if(IsRandom)
		{
			State = UnityEngine.Random.Range(0, ChildStates);
		}
		else
		{
			// Sequential mode cycles 1..ChildStates-1 then 0, e.g. ChildStates 3 gives 1, 2, 0.
			State ++;
			if(State >= ChildStates)
			{
				State = 0;
			}
		}
		smao.Animator.SetInteger(ParameterHash, State);
	}
}
