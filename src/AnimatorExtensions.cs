using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AnimatorExtensions
{
    /// <summary>
    /// Full-path hash of the current state on the layer, as the *States classes hold them.
    /// </summary>
    public static int State(this Animator animator, int layer)
    {
        return animator.GetCurrentAnimatorStateInfo(layer).fullPathHash;
    }

    public static bool HasParameter(this Animator animator, int parameterHash)
    {
        return animator.parameters.Any(p => p.nameHash == parameterHash);
    }

    public static void Select(this Animator animator)
    {
        animator.SetBool(AnimatorParameters.IsSelected, true);
    }

    public static void Deselect(this Animator animator)
    {
        animator.SetBool(AnimatorParameters.IsSelected, false);
    }

    /// <summary>
    /// Adds the current value of every parameter of the animator's controller to parameters.
    /// </summary>
    public static void MapAnimatorToParameters(this Animator animator, List<AnimatorParameter> parameters)
    {
        parameters.AddRange(animator.parameters.Select(p => new AnimatorParameter(animator, p.nameHash, p.type)));
    }

    /// <summary>
    /// Writes saved values back; triggers hold no value and are left alone.
    /// </summary>
    public static void MapParametersToAnimator(this Animator animator, List<AnimatorParameter> parameters)
    {
        foreach (var parameter in parameters)
        {
            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(parameter.parameterHash, (int)parameter.data);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(parameter.parameterHash, (float)parameter.data);
                    break;
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(parameter.parameterHash, (bool)parameter.data);
                    break;
            }
        }
    }
}
