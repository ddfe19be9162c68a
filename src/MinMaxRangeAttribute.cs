using System;

/// <summary>
/// Attribute used to make a Vector2 a minimum max range in the Inspector, its x value can't go bellow the specified min value and its y value can't go beyond the specified max value
/// </summary>
public class MinMaxRangeAttribute : Attribute
{
    public float Min { get; private set; }

    public float Max { get; private set; }

    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
