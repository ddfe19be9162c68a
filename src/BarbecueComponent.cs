using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 烧烤架
/// </summary>
public class BarbecueComponent : ComponentBehaviour
{
    /// <summary>
    /// These reactive fields are not initialised here, so they must be assigned in the Inspector
    /// before use.
    /// </summary>
    public BoolReactiveProperty IsOpen;
    public IntReactiveProperty Intensity;
    public GameObjectReactiveProperty CurrentTool;
    public BarbecueToolTypeReactiveProperty CurrentToolType;
    /// <summary>
    /// 烧烤架架子
    /// </summary>
    public Transform Container;
    /// <summary>
    /// //烤加的把手
    /// </summary>
    public Transform BBQHandle;
    public Vector3 BBQHandleRotation;
    /// <summary>
    /// 倒油预执体
    /// </summary>
    public GameObject fallOilPrefab;
    /// <summary>
    /// 粒子效果
    /// </summary>
    public GameObject FireParticlePrefab;
}
