/*
 * Runs the base action, then passes the same context to the assigned DelegateAction asset.
 */
using UnityEngine;

public class ExecuteDelegateAction : StateMachineAction
{
    public DelegateAction DelegateAction;

    public override void Execute(StateMachineActionObject smao)
    {
        base.Execute(smao);
        DelegateAction.Execute(smao);
    }
}
