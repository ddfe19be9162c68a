/*
 * Holds one prefab reference and has no behaviour.
 */
using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// 生成切碎的蘑菇，预制体
/// </summary>
public class BlenderMushComponent : ComponentBehaviour
{
    public GameObject Prefab;
}
