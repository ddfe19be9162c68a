/*
 * Holds a maximum volume that defaults to 800.
 */
using AlphaECS.Unity;
using UnityEngine;

public class VolumeComponent : ComponentBehaviour
{
    /// <summary>
    /// 最大容量
    /// </summary>
    public float MaxVolume = 800;
}
