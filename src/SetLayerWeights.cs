/*
 * Tweens each animator layer's weight to its listed value over 0.25 seconds; a layer with a
 * negative entry is left unchanged.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
[Serializable]
public class SetLayerWeights : StateMachineAction
{
	public List<float> LayerWeights = new List<float>();
	
	public override void Execute (StateMachineActionObject smao)
	{
		for(int i = 0; i < LayerWeights.Count; i++)
		{
			// Copied each iteration so every closure keeps its own layer index, not the loop's
			// final value.
			int index = i;
			if (LayerWeights[index] >= 0f)
			{
				float target = LayerWeights[index];
				DOTween.To(() => { return smao.Animator.GetLayerWeight(index); }, 
					x => { smao.Animator.SetLayerWeight(index, x); }, target, 0.25f)
					.OnComplete(() => { smao.Animator.SetLayerWeight(index, target); });
			}
		}
	}
}
