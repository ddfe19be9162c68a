/*
 * Holds settings for a subdivided edge collider: physic material, subdivisions (default 24),
 * depth, overlap, bottom and top points, and its group.
 */
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;

public class EdgeColliderComponent : ComponentBehaviour
{
    public PhysicMaterial PhysicMaterial;

    /// <summary>
    /// 中间细分切线
    /// </summary>
    [FormerlySerializedAs("subdiv")]
    public IntReactiveProperty Subdivisions = new IntReactiveProperty(24);
    /// <summary>
    /// Also loads values saved under the name width, so older serialized data keeps its depth.
    /// </summary>
    [FormerlySerializedAs("width")]
    public FloatReactiveProperty Depth = new FloatReactiveProperty(0.005f);

    [FormerlySerializedAs("overlap")]
    public FloatReactiveProperty Overlap = new FloatReactiveProperty(0);
    [FormerlySerializedAs("point0")]
    public Vector3ReactiveProperty BottomPoint = new Vector3ReactiveProperty();
    [FormerlySerializedAs("point1")]
    public Vector3ReactiveProperty TopPoint = new Vector3ReactiveProperty();
    [FormerlySerializedAs("group")]
    public EdgeColliderGroup Group;
}
