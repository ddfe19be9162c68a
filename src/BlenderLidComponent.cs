/*
 * Holds the lid object reference and has no behaviour.
 */
using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// 控制盖子的开启和关闭
/// </summary>
public class BlenderLidComponent : ComponentBehaviour
{
    public GameObject Lid; 
}
