/*
 * Full-path state hashes built on the OpenKitchenHint layer name rather than on Base Layer.
 */
using UnityEngine;

public static class OpenKitchenHintStates
{
    public static int Enabling = Animator.StringToHash("OpenKitchenHint.Enabling");
    public static int Disabling = Animator.StringToHash("OpenKitchenHint.Disabling");
}
