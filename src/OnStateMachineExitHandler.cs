/*
 * When the animator exits a sub-state machine, builds one context with the animator, that
 * machine's path hash and Exit, then runs each action in list order.
 */
using UnityEngine;

public class OnStateMachineExitHandler : StateMachineHandler
{
	public override void OnStateMachineExit (Animator animator, int stateMachinePathHash)
	{
		base.OnStateMachineExit (animator, stateMachinePathHash);
		StateMachineActionObject smao = new StateMachineActionObject();
		smao.Animator = animator;
		smao.PathHash = stateMachinePathHash;
		smao.State = AnimatorState.Exit; 
		for (int i=0;i<this.Actions.Count;i++)
		{
			this.Actions[i].Execute(smao);
		}
	}

}
