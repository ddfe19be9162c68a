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
        // Value is written with SetInteger, so the target must be an int parameter.
        smao.Animator.SetInteger(ParameterHash, Value);
    }
}
