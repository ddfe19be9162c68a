using UnityEngine;

/// <summary>
/// Full-path hashes of the character portrait's states on its base layer.
/// </summary>
public static class CharacterPortraitStates
{
    public static int Minimizing = Animator.StringToHash("Base Layer." + AnimatorCommands.Minimizing.AsString());
}
