/*
 * Sets an integer animator parameter to a fixed Value, using the hash of ParameterName computed
 * once in OnEnable.
 */
using UnityEngine;
using DG.Tweening;
using System;
[Serializable]
public class SetAnimatorParameter : StateMachineAction
{
	public string ParameterName;
	private int ParameterHash;
	public int Value;
	
	void OnEnable ()
	{
		ParameterHash = Animator.StringToHash(ParameterName);
	}
	
	public override void Execute (StateMachineActionObject smao)
	{
		smao.Animator.SetInteger(ParameterHash, Value);
	}
}
