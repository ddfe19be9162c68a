/*
 * Holds the transform of a barbecue tool that has just changed.
 */
using UnityEngine;

public class BBQToolChanged
{
    public Transform Target;

    public BBQToolChanged(Transform target)
    {
        this.Target = target;
    }
}
