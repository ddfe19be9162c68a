using System;
using DG.Tweening;
using UnityEngine;

[Serializable]
public class SetFloatParameter : StateMachineAction
{
    public string ParameterName;
    private int ParameterHash;
    public int Value;

    private void OnEnable()
    {
        ParameterHash = Animator.StringToHash(ParameterName);
    }

    public override void Execute(StateMachineActionObject smao)
    {
        // Value is written with SetFloat, so the target must be a float parameter.
        smao.Animator.SetFloat(ParameterHash, Value);
    }
}
