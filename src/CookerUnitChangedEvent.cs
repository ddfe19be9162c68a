/*
 * Carries the HeatType passed to its constructor in a public field.
 */
using UnityEngine;

public class CookerUnitChangedEvent
{
    public HeatType HeatType;

    public CookerUnitChangedEvent(HeatType heatType)
    {
        HeatType = heatType;
    }
}
