using AlphaECS.Unity;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// TargetCapacity and CurrentCapacity share the 0 to 3600 scale; maxCapacity must be at least 1.
/// </summary>
public class BlenderComponent : ComponentBehaviour
{
    /// <summary>
    /// 目标容量
    /// </summary>
    [Range(0, 3600)]
    public float TargetCapacity;

    /// <summary>
    /// 内部被粉碎处理的物体
    /// </summary>
    public ReactiveCollection<OutsideFoodComponent> OutsideFoodComponentCollection = new ReactiveCollection<OutsideFoodComponent>();

    /// <summary>
    /// 操作是否打开
    /// </summary>
    public BoolReactiveProperty IsOpen = new BoolReactiveProperty();
    /// <summary>
    /// 马达是否开启
    /// </summary>
    public FloatReactiveProperty Power = new FloatReactiveProperty(0);

    /// <summary>
    /// Speed is a live reactive value, separate from the fixed blade Velocity of 1000.
    /// </summary>
    public ReactiveProperty<float> Speed = new ReactiveProperty<float>();
    /// <summary>
    /// 刀旋转速度
    /// </summary>
    public float Velocity=1000;

    /// <summary>
    /// Percent stays between 0 and 1, for example 1200 of a 2400 capacity gives 0.5.
    /// </summary>
    [RangeReactiveProperty(0, 1)]
    public FloatReactiveProperty Percent = new FloatReactiveProperty();
    /// <summary>
    /// 当前机器里物体的容量
    /// </summary>
    [RangeReactiveProperty(0, 3600)]
    public FloatReactiveProperty CurrentCapacity = new FloatReactiveProperty();
    /// <summary>
    /// 机器放入物体的容量
    /// </summary>
    [Range(1, 3600)]
    public float maxCapacity = 2400;

    /// <summary>
    /// 混合器底部平面
    /// </summary>
    public Transform bladeTransform;

    /// <summary>
    /// 粉碎物体的列表
    /// </summary>
    public List<FoodType> MushInsideList = new List<FoodType>();

    /// <summary>
    /// 混合器水液
    /// </summary>
    public SkinnedMeshRenderer liquidRenderer;

    /// <summary>
    /// 食物混合后的颜色
    /// </summary>
    public Color targetColor;

    /// <summary>
    /// 开灯材质
    /// </summary>
    public Material OnLight;
}
