/// <summary>
/// Performance tier of the device, lowest first; systems compare tiers by this order.
/// </summary>
public enum DevicePerformance
{
    VeryLow = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    VeryHigh = 4
}
