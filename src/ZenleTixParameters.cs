/*
 * Hashes of the Animator parameters named Idle and IsUpgrading.
 */
using UnityEngine;

public static class ZenleTixParameters
{
    public static int Idle = Animator.StringToHash("Idle");
    public static int IsUpgrading = Animator.StringToHash("IsUpgrading");
}
