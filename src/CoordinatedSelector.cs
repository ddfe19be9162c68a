/*
 * Takes turns among the animator integer parameters that currently share the highest value. Each
 * Execute reads the named parameters and picks one from that top group that has not been picked
 * since the last reset. It then raises the picked parameter to that value plus one. A subscription
 * waits for the layer to enter and then leave the state at PathHash, and then puts the group's
 * values back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class CoordinatedSelector : StateMachineAction
{
	public List<string> Parameters = new List<string>();
	private Dictionary<int, int> ParameterTable = new Dictionary<int, int>();
	private List<int> PreviousParameters = new List<int>();

	private System.IDisposable WaitForExit;

	private void OnEnable()
	{
		for (int i = 0; i < Parameters.Count; i++)
		{
			int parameterName = Animator.StringToHash(Parameters[i]);
			// Names must be distinct, since Add throws when a hash repeats.
			ParameterTable.Add(parameterName, 0);
		}
		PreviousParameters.Clear();
	}

	public override void Execute(StateMachineActionObject smao)
	{
		base.Execute(smao);

		if (Parameters.Count <= 0)
		{
			return;
		}

		// Keys are copied first because the table cannot be written while its own key collection
		// is being enumerated.
		List<int> keys = ParameterTable.Keys.ToList();
		foreach (int parameter in keys)
		{
			ParameterTable[parameter] = smao.Animator.GetInteger(parameter);
		}

		var groups =
			from kvp in ParameterTable
			group kvp by kvp.Value into grouping
			orderby grouping.Key descending
			select grouping;

		var highScores = groups.First();
		int parameterValue = highScores.Key;

		int updatedParameterKey = 0;
		// Example: A, B and C all read 2 and A was picked before; A is zeroed and skipped, B is
		// zeroed and chosen, and C is left alone.
		foreach (var parameters in highScores)
		{
			smao.Animator.SetInteger(parameters.Key, 0);
			if (PreviousParameters.Contains(parameters.Key))
			{
				continue;
			}

			updatedParameterKey = parameters.Key;
			break;
		}

		// Zero means every top parameter was already picked, so the round restarts with the
		// group's first entry.
		if (updatedParameterKey == 0)
		{
			PreviousParameters.Clear();
			updatedParameterKey = highScores.First().Key;
		}

		PreviousParameters.Add(updatedParameterKey);

		if (WaitForExit != null)
		{
			WaitForExit.Dispose();
		}

		WaitForExit = Observable
			.EveryUpdate()
			.Where((long _) => smao.Animator.State(smao.LayerIndex) == smao.PathHash)
			.FirstOrDefault()
			.SelectMany(
				Observable
					.EveryUpdate()
					.Where((long _) => smao.Animator.State(smao.LayerIndex) != smao.PathHash)
			)
			.FirstOrDefault()
			.Subscribe((long _) =>
			{
				foreach (var parameter in highScores)
				{
					var value = smao.Animator.GetInteger(parameter.Key);
					if (value == 0 || value == parameterValue + 1)
					{
						smao.Animator.SetInteger(parameter.Key, parameterValue);
					}
				}
			})
			.AddTo(smao.Animator);

		smao.Animator.SetInteger(updatedParameterKey, parameterValue + 1);
	}
}
