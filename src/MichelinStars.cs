using UnityEngine;

/// <summary>
/// Full-path hashes of the star display's level states on the base layer, indexed by star count
/// from 0 to 3.
/// </summary>
public static class MichelinStars
{
    public static int[] Level =
    {
        Animator.StringToHash("Base Layer.Level0"),
        Animator.StringToHash("Base Layer.Level1"),
        Animator.StringToHash("Base Layer.Level2"),
        Animator.StringToHash("Base Layer.Level3")
    };
}
