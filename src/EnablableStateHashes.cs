using UnityEngine;

/// <summary>
/// Short-name hashes of the states an enablable's animator plays for its commands.
/// </summary>
public static class EnablableStateHashes
{
    public static int Enabling = Animator.StringToHash(AnimatorCommands.Enabling.AsString());
    public static int Disabling = Animator.StringToHash(AnimatorCommands.Disabling.AsString());
}
