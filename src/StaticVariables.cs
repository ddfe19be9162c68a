using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared constants: shader property ids, per-tier quality tables, heat audio levels and timespans.
/// </summary>
public static class StaticVariables
{
    public static readonly int Color = Shader.PropertyToID("_Color");
    public static readonly int BubbleRippleRange = Shader.PropertyToID("_BubbleRippleRange");
    public static readonly int BubbleSpeed = Shader.PropertyToID("_BubbleSpeed");

    /// <summary>
    /// Quality level index of each tier, in the project's quality list order.
    /// </summary>
    public static readonly Dictionary<DevicePerformance, int> QualityLevels = new Dictionary<DevicePerformance, int>
    {
        { DevicePerformance.VeryLow, 0 },
        { DevicePerformance.Low, 1 },
        { DevicePerformance.Medium, 2 },
        { DevicePerformance.High, 3 },
        { DevicePerformance.VeryHigh, 4 }
    };

    /// <summary>
    /// Mipmaps skipped on every texture: 0 keeps full size, each step halves it.
    /// </summary>
    public static readonly Dictionary<DevicePerformance, int> TextureLimits = new Dictionary<DevicePerformance, int>
    {
        { DevicePerformance.VeryLow, 2 },
        { DevicePerformance.Low, 1 },
        { DevicePerformance.Medium, 1 },
        { DevicePerformance.High, 0 },
        { DevicePerformance.VeryHigh, 0 }
    };

    /// <summary>
    /// Audio heat strength of each heat level 0 to 3, as the stove dial gives it: 0 is off.
    /// </summary>
    public static readonly float[] HeatAudioIntensities = { 0f, 0.5f, 1.5f, 2.5f };

    public static readonly TimeSpan TS_0_05 = TimeSpan.FromSeconds(0.05);
    public static readonly TimeSpan TS_0_25 = TimeSpan.FromSeconds(0.25);
    public static readonly TimeSpan TS_0_5 = TimeSpan.FromSeconds(0.5);
    public static readonly TimeSpan TS_0_75 = TimeSpan.FromSeconds(0.75);
}
