/*
 * Sets an integer animator parameter to a random value drawn from RangedValue on each Execute.
 */
using System;
using DG.Tweening;
using UnityEngine;

[Serializable]
public class SetIntParameter : StateMachineAction
{
    public string ParameterName;

    public int Value;
    public RangedInt RangedValue;

    private int ParameterHash;

    private void OnEnable()
    {
        ParameterHash = Animator.StringToHash(ParameterName);
    }

    public override void Execute(StateMachineActionObject smao)
    {
        // The integer Range excludes its maximum, so MinValue 1 and MaxValue 4 give 1, 2 or 3.
        int value = UnityEngine.Random.Range(RangedValue.MinValue, RangedValue.MaxValue);
        smao.Animator.SetInteger(ParameterHash, value);
    }
}
