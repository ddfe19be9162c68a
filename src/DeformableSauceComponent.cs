using AlphaECS.Unity;
using UnityEngine;
using System;
using UniRx;

/// <summary>
/// Concrete subclass so Unity can serialize a reactive sauce state.
/// </summary>
[Serializable]
public class SauceStateReactiveProperty : ReactiveProperty<SauceState>
{
    public SauceStateReactiveProperty()
    {
    }
    public SauceStateReactiveProperty(SauceState initialValue)
        : base(initialValue)
    {
    }
}

/// <summary>
/// 用于形变
/// </summary>
public class DeformableSauceComponent : ComponentBehaviour
{
    /// <summary>
    /// 动态计算网络的组件
    /// </summary>
    [HideInInspector] public SimpleMesh CurrentMesh;
    /// <summary>
    /// OriginMesh keeps the undeformed mesh so CurrentMesh can be rebuilt from it.
    /// </summary>
    [HideInInspector] public SimpleMesh OriginMesh;
    /// <summary>
    /// 预览是否形变组件
    /// </summary>
    [HideInInspector] public SimpleMesh PreviewMesh;
    /// <summary>
    /// 动态计算的时长
    /// </summary>
    public float Duration = 5;
    /// <summary>
    /// 凸起范围
    /// </summary>
    public float BumpRange = 0.05f;
    /// <summary>
    /// 凸起高度
    /// </summary>
    public float BumpHeight = 0.02f;
    /// <summary>
    /// 扩散速度
    /// </summary>
    public float SpreadSpeed = 0.04f;
    /// <summary>
    /// 是否可以互动
    /// </summary>
    public bool Interactive = true;

    /// <summary>
    /// The sauce state is reactive so systems see each change.
    /// </summary>
    public SauceStateReactiveProperty State = new SauceStateReactiveProperty();

    /// <summary>
    /// 当前形变百分比
    /// </summary>
    [RangeReactiveProperty(0, 1)] public FloatReactiveProperty CurrentPercentage = new FloatReactiveProperty();
    /// <summary>
    /// 预览形变百分比
    /// </summary>
    public float PreviewPercentage{get;set;}
    /// <summary>
    /// 当前调料颜色
    /// </summary>
    public ColorReactiveProperty Color = new ColorReactiveProperty();

    /// <summary>
    /// The last hit point where the sauce is deformed.
    /// </summary>
    public Vector3ReactiveProperty HitPosition = new Vector3ReactiveProperty();
}
