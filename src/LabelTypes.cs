/*
 * Serializable min and max pairs for float and int values. The constructors store both bounds as
 * given, with no check that MinValue is at most MaxValue.
 */
using System;

[Serializable]
public struct RangedFloat
{
    public float MinValue;
    public float MaxValue;

    public RangedFloat(float min, float max)
    {
        MinValue = min;
        MaxValue = max;
    }
}

[Serializable]
public struct RangedInt
{
    public int MinValue;
    public int MaxValue;

    public RangedInt(int min, int max)
    {
        MinValue = min;
        MaxValue = max;
    }
}
