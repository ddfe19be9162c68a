/*
 * Sets a bool animator parameter to Value. The name is hashed in OnEnable, so a later rename needs
 * a re-enable.
 */
using DG.Tweening;
using UnityEngine;

public class SetBoolParameter : StateMachineAction
{
    public string ParameterName;
    private int ParameterHash;
    public bool Value = false;

    private void OnEnable()
    {
        ParameterHash = Animator.StringToHash(ParameterName);
    }

    public override void Execute(StateMachineActionObject smao)
    {
        smao.Animator.SetBool(ParameterHash, Value);
    }
}
