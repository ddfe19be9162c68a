/*
 * Holds a stirrer's reactive origin, its collider, a force the inspector limits to 0.0001–100, and
 * a layer mask that matches all layers by default. The old lowercase names still load.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using UnityEngine.Serialization;

/// <summary>
/// 用于搅拌棒
/// </summary>
public class StirrerComponent : ComponentBehaviour {

    [FormerlySerializedAs("origin")]
    public TransformReactiveProperty Origin = new TransformReactiveProperty();

    public Collider Collider;

    /// <summary>
    /// 搅拌棒推动水的阻力
    /// </summary>
    [Range(0.0001f, 100)]
    [FormerlySerializedAs("force")]
    public float Force = 0.1f;

    /// <summary>
    /// 碰撞检测层
    /// </summary>
    [FormerlySerializedAs("layerMask")]
    public LayerMask LayerMask = -1;
}
