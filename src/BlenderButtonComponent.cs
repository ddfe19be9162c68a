/*
 * Holds a speed value that the inspector limits to 0 through 3.
 */
using UnityEngine;
using AlphaECS.Unity;
public class BlenderButtonComponent : ComponentBehaviour
{
    /// <summary>
    /// 切碎的速率
    /// </summary>
    [Range(0, 3)]
    public int Speed;
}
