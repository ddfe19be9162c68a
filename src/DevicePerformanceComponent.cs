using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using SubjectNerd.Utilities;
/// <summary>
/// Device performance component.
/// </summary>
public class DevicePerformanceComponent : ComponentBehaviour
{
    /// <summary>
    /// Performance setting read by systems that scale effects to the device.
    /// </summary>
    public DevicePerformance Performance;
}
