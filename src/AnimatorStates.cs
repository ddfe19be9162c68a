using UnityEngine;

/// <summary>
/// Short-name hashes of states shared by several controllers, found on whichever layer is asked.
/// </summary>
public static class AnimatorStates
{
    public static int Disabled = Animator.StringToHash("Disabled");
}
