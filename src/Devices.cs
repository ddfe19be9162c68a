using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The running device's screen shape and performance tier, read from the screen and the system.
/// </summary>
public static class Devices
{
    private static readonly Dictionary<AspectRatio, float> Ratios = new Dictionary<AspectRatio, float>
    {
        { AspectRatio.Square, 1f },
        { AspectRatio.iPad4to3, 4f / 3f },
        { AspectRatio.iPad3to2, 3f / 2f },
        { AspectRatio.Monitor16to10, 16f / 10f },
        { AspectRatio.Widescreen16to9, 16f / 9f },
        { AspectRatio.Res5Digit, 19.5f / 9f }
    };

    /// <summary>
    /// The listed shape nearest to the long side over the short side, in either orientation.
    /// </summary>
    public static AspectRatio AspectRatio
    {
        get
        {
            float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);
            return Ratios.OrderBy(r => Mathf.Abs(r.Value - ratio)).First().Key;
        }
    }

    public static DevicePerformance Performance
    {
        get
        {
            // By system memory in MB.
            int memory = SystemInfo.systemMemorySize;
            return memory >= 5500 ? DevicePerformance.VeryHigh
                : memory >= 3500 ? DevicePerformance.High
                : memory >= 2500 ? DevicePerformance.Medium
                : memory >= 1500 ? DevicePerformance.Low
                : DevicePerformance.VeryLow;
        }
    }
}
