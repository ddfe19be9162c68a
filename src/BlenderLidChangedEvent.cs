/*
 * Carries one flag, set by the constructor, telling whether the lid is on.
 */
using UnityEngine;

internal class BlenderLidChangedEvent
{
    public bool LidOn;

    public BlenderLidChangedEvent(bool lidOn)
    {
        LidOn = lidOn;
    }
}
