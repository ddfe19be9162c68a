/*
 * Snapshots one Animator parameter: its type, its hash, and the value the Animator holds for it at
 * construction time, boxed into data.
 */
using UnityEngine;

public class AnimatorParameter
{
    public AnimatorControllerParameterType type;
    public int parameterHash;
    public object data;

    /// <summary>
    /// Reads the current value by hash. Int, Float and Bool each use their matching getter; any
    /// other type, such as Trigger, leaves data null.
    /// </summary>
    public AnimatorParameter(Animator animator, int parameterHash, AnimatorControllerParameterType type)
    {
        this.type = type;
        this.parameterHash = parameterHash;

        switch (type)
        {
            case AnimatorControllerParameterType.Int:
                data = animator.GetInteger(parameterHash);
                break;
            case AnimatorControllerParameterType.Float:
                data = animator.GetFloat(parameterHash);
                break;
            case AnimatorControllerParameterType.Bool:
                data = animator.GetBool(parameterHash);
                break;
        }
    }

    public AnimatorParameter(Animator animator, string parameterName, AnimatorControllerParameterType type)
    {
        this.type = type;
        // Hashing the name gives the same key the first constructor takes, so both constructors
        // produce identical fields for the same parameter.
        parameterHash = Animator.StringToHash(parameterName);

        switch (type)
        {
            case AnimatorControllerParameterType.Int:
                data = animator.GetInteger(parameterHash);
                break;
            case AnimatorControllerParameterType.Float:
                data = animator.GetFloat(parameterHash);
                break;
            case AnimatorControllerParameterType.Bool:
                data = animator.GetBool(parameterHash);
                break;
        }
    }
}
