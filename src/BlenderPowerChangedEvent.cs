/*
 * Carries a single float speed value, set through the constructor and left publicly writable.
 */
using UnityEngine;

internal class BlenderPowerChangedEvent
{
    public float Speed;

    public BlenderPowerChangedEvent(float speed)
    {
        Speed = speed;
    }
}
