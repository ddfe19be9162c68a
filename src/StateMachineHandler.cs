/*
 * Behaviour holding the ordered action list, hidden from the default inspector, that subclasses
 * run.
 */
using UnityEngine;
using System.Collections.Generic;


public class StateMachineHandler : StateMachineBehaviour
{
	[HideInInspector]
	public List<StateMachineAction> Actions = new List<StateMachineAction>();

}
