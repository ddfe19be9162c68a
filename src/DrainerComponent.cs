using AlphaECS.Unity;
using System;
using UnityEngine;
using UniRx;

/// <summary>
/// 控制沥水的合上或者打开
/// </summary>
public class DrainerComponent : ComponentBehaviour
{
    /// <summary>
    /// 沥水方法分为倾倒和抬起方式
    /// </summary>
    public DrainerType Type;


    /// <summary>
    /// 旋转幅度
    /// </summary>
	public float RotationSpeed = 0.01f;
	

    /// <summary>
    /// 旋转角度
    /// </summary>
	public Transform RotationTarget;
	/// <summary>
	/// Rotation stays between MinAngle and MaxAngle, in steps of RotationSpeed.
	/// </summary>
	public float MinAngle;
	public float MaxAngle;
    /// <summary>
    /// 操作是否进行
    /// </summary>
    public BoolReactiveProperty IsDraining;

    /// <summary>
    /// 沥水后粉碎的食物掉落
    /// </summary>
    public Transform TopCollider;
    /// <summary>
    /// Colliders and particles used when chopped food falls out after draining.
    /// </summary>
    public Transform BottomCollider;
    public ParticleSystem Particles;
}
