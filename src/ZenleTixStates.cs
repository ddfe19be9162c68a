/*
 * Full-path hashes of the three Base Layer upgrade states, A through C.
 */
using UnityEngine;

public static class ZenleTixStates
{
    public static int UpgradeA = Animator.StringToHash("Base Layer.UpgradeA");
    public static int UpgradeB = Animator.StringToHash("Base Layer.UpgradeB");
    public static int UpgradeC = Animator.StringToHash("Base Layer.UpgradeC");
}
