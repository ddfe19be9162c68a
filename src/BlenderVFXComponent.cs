using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 渲染粉碎机的特效
/// </summary>
public class BlenderVFXComponent : ComponentBehaviour
{
    /// <summary>
    /// 溢出特效
    /// </summary>
    public GameObject[] overflowParticles;
}
