/*
 * When the animator enters a sub-state machine, builds one context with the animator, that
 * machine's path hash and Enter, then runs each action in list order.
 */
using UnityEngine;

public class OnStateMachineEnterHandler : StateMachineHandler
{
	public override void OnStateMachineEnter (Animator animator, int stateMachinePathHash)
	{
		base.OnStateMachineEnter (animator, stateMachinePathHash);
		StateMachineActionObject smao = new StateMachineActionObject();
		smao.Animator = animator;
		smao.PathHash = stateMachinePathHash;
		smao.State = AnimatorState.Enter; 
		for (int i=0;i<this.Actions.Count;i++)
		{
			this.Actions[i].Execute(smao);
		}
	}

}
