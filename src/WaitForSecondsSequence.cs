/*
 * A waypoint step asset that delays the walker by WaitTime seconds, using a tween with no visible
 * effect.
 */
using AlphaECS;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Waypoint Sequence/Wait For Seconds Sequence")]
public class WaitForSecondsSequence : WaypointSequence
{
    public float WaitTime;

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        // Copied so the tween counts down the local and the serialized WaitTime is unchanged;
        // WaitTime 2 gives a 2-second tween.
        float tempWaitTime = WaitTime;
        var waitForSeconds = DOTween.To(() => tempWaitTime, x => tempWaitTime = x, 0, tempWaitTime);
        var sequence = DOTween.Sequence();
        return sequence.Append(waitForSeconds);
    }
}
