/*
 * Full-path hashes of the intro Animator's Base Layer states.
 */
using UnityEngine;

public static class IntroStates
{
    public static int Entry = Animator.StringToHash("Base Layer.Entry");
    public static int Idle = Animator.StringToHash("Base Layer.Idle");
}
