/*
 * Hash of the Bool parameter that starts and stops a station's preview.
 */
using UnityEngine;

public static class UnlockableTargetParameters
{
    public static int IsPreviewing = Animator.StringToHash("IsPreviewing");
}
