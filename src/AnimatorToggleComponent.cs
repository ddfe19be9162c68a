/*
 * Pairs an array of toggle options with an array of animators; both start as empty arrays rather
 * than null.
 */
using AlphaECS.Unity;
using UnityEngine;

/// <summary>
/// Animator toggle component.
/// </summary>
public class AnimatorToggleComponent : ComponentBehaviour
{
 	public AnimatorToggleOption[] Options = new AnimatorToggleOption[0];
	public Animator[] Animators = new Animator[0];
}
