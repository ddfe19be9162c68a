/*
 * Writes the context's animator name, layer index, path hash and state info as four separate
 * console entries.
 */
using UnityEngine;
public class LogMessage : StateMachineAction
{
	public string Message;
	public override void Execute(StateMachineActionObject smao)
	{
        Debug.Log(smao.Animator.name);
        Debug.Log(smao.LayerIndex);
        Debug.Log(smao.PathHash);
        Debug.Log(smao.StateInfo);
	}
}
