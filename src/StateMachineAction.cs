/*
 * Base asset for actions; Execute does nothing until a subclass overrides it.
 */
using UnityEngine;


public class StateMachineAction : ScriptableObject
{
	public virtual void Execute(StateMachineActionObject smao)
	{
	}
}
