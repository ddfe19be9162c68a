/*
 * Holds heating state for a food item: a reactive Heating flag, the heated plane, the heater
 * transform, one reactive progress value per heating method and a speed per method.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// 用于管理食物熟化
/// 用于控制食物的熟化程度
/// </summary>
public class HeatableComponent : ComponentBehaviour
{
	public BoolReactiveProperty Heating;
	/// <summary>
    /// 正在加热的面，y向上平整表面,在石头中当做水平面用
    /// </summary>
	public Plane HeatPlane;
	/// <summary>
    /// 用于判断加热站与加热修正的距离
    /// </summary>
	public TransformReactiveProperty Heater = new TransformReactiveProperty();


	/// <summary>
    /// 加热进度的对应值
    /// </summary>
	#region "Heat Type" Attributes
    [RangeReactiveProperty(0, 1)] [Tooltip("0 raw; 0.5 well cooked; 1 over cooked")] public FloatReactiveProperty CookedPercent = new FloatReactiveProperty();
	/// <summary>
	/// Only CookedPercent has the inspector 0–1 range; these other percentages have no range
	/// attribute.
	/// </summary>
	public FloatReactiveProperty BoiledPercent = new FloatReactiveProperty();
	public FloatReactiveProperty SteamedPercent = new FloatReactiveProperty();
	public FloatReactiveProperty FriedPercent = new FloatReactiveProperty();
	public FloatReactiveProperty GrilledPercent = new FloatReactiveProperty();
	public FloatReactiveProperty BurntPercent = new FloatReactiveProperty();

    /// <summary>
    /// 不同热途径的速度
    /// </summary>
	public float BoilSpeed = 0.1f;
	public float SteamSpeed = 0.1f;
	/// <summary>
	/// Frying and grilling default to ten times the boil and steam speed (1 against 0.1), and
	/// burning defaults to 0.5.
	/// </summary>
	public float FrySpeed = 1f;
	public float GrillSpeed = 1f;
	public float BurnSpeed = 0.5f;

	#endregion
}
