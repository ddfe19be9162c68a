using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// A bucket moves between OriginAnchor and ActiveAnchor; IsActive is not initialised here and must
/// be assigned.
/// </summary>
public class BucketComponent : ComponentBehaviour
{
    /// <summary>
    /// 海绵工具
    /// </summary>
    public SpongeComponent Sponge;
    /// <summary>
    /// 原始桶安放位置
    /// </summary>
    public MovableTargetComponent OriginAnchor;
    /// <summary>
    /// 激活桶的安放位置
    /// </summary>
    public MovableTargetComponent ActiveAnchor;

    /// <summary>
    /// 输入区域
    /// </summary>
    public Transform InputAnchor;
    /// <summary>
    /// 装餐具的容器
    /// </summary>
    public Transform[] PlateContainers;

    /// <summary>
    /// 是否包含餐具的状态
    /// </summary>
    public BoolReactiveProperty IsActive;

    /// <summary>
    /// 装餐具的集合
    /// </summary>
    public ReactiveCollection<Transform> Plates = new ReactiveCollection<Transform>();
}
