/*
 * Carries the HeatType passed to its constructor in a public field.
 */
using UnityEngine;

public class HeaterEnabledEvent
{
    public HeatType HeatType;

    public HeaterEnabledEvent(HeatType heatType)
    {
        HeatType = heatType;
    }
}
