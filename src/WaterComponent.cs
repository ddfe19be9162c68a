using UnityEngine;
using AlphaECS.Unity;
using UnityEngine.Serialization;
using UniRx;

/// <summary>
/// 用于处理容器内部的水变化
/// </summary>
public class WaterComponent : ComponentBehaviour
{
    /// <summary>
    /// 用于存放容器下的水
    /// </summary>
    public Transform Container;

    /// <summary>
    /// 用于计算倾倒水面的倾斜角度
    /// </summary>
    public float CalculateInterval = 0.1f;

    #region Water State
    /// <summary>
    /// 水体积/百分比
    /// </summary>
    public FloatReactiveProperty Volume;
    /// <summary>
    /// 水倾斜角度
    /// </summary>
    public FloatReactiveProperty DipAngle;
    /// <summary>
    /// 水的流入
    /// </summary>
    public Vector3ReactiveProperty FlowPoint;
    /// <summary>
    /// 水是否在倾倒
    /// </summary>
    public BoolReactiveProperty IsFlowing;
    /// <summary>
    /// Fixes the misspelt old name so saved values still load.
    /// </summary>
    [FormerlySerializedAs("ShapChangeAvailable")]
    public bool ShapeChangeAvailable;

    /// <summary>
    /// LevelHeight is the water level height used with Volume.
    /// </summary>
    public float LevelHeight;
    /// <summary>
    /// 水旋转速度
    /// </summary>
    public FloatReactiveProperty RotateSpeed;
    /// <summary>
    /// 水波高度
    /// </summary>
    public FloatReactiveProperty WaveHeight;
    /// <summary>
    /// 水波速度
    /// </summary>
    public float WaveSpeed;
    #endregion

    #region Wave
    /// <summary>
    /// 最大的水波速度
    /// </summary>
    public float MaxWaveSpeed = 4;

    /// <summary>
    /// 最大水波高度
    /// </summary>
    public float MaxWaveHeight = 0.025f;

    /// <summary>
    /// 水波组的数量
    /// </summary>
    public int WavePointNum = 5;

    /// <summary>
    /// 水波给定的半径
    /// </summary>
    public float WaveRadius = 0.05f;

    #endregion


    #region Rotation
    /// <summary>
    /// 最大的水底旋转角度
    /// </summary>
    public float MaxRotateSpeed = 4;
    /// <summary>
    /// 水阻力的大小,值越小旋转时，减速越慢
    /// </summary>
    public float RotateDrag = 1F;
    #endregion
}
