/*
 * Holds settings and state for an absorbing area: reactive interaction-area and container
 * transforms, a scale the inspector limits to 0–2, a particle object, a layer mask, item lists and
 * a reactive item collection. Apart from Count, it has no logic.
 */
using System;
using System.Collections.Generic;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// 用于碰撞的区域检测，必须配合刚体使用,用于排水
/// </summary>
public class AbsorbComponent : ComponentBehaviour
{
    public bool SuppressIngredients;

    public float SuppressDelay = 0.1f;
    public float SuppressThreshold = 0.02f;


    /// <summary>
    /// 用于控制发光圈大小
    /// </summary>
    [FormerlySerializedAs("interactionArea")]
    public TransformReactiveProperty InteractionArea = new TransformReactiveProperty();

    /// <summary>
    /// 容器的点，指定在容器下
    /// </summary>
    [FormerlySerializedAs("container")]
    public TransformReactiveProperty Container = new TransformReactiveProperty();

    [FormerlySerializedAs("scale")]
    [RangeReactiveProperty(0, 2)] public FloatReactiveProperty Scale = new FloatReactiveProperty(1);
    /// <summary>
    /// 物体滴落特效
    /// </summary>
    [FormerlySerializedAs("particle")]
    public GameObject Particles;

    /// <summary>
    /// 碰撞检测层
    /// </summary>
    public LayerMask layerMask = -1;

    public List<GameObject> OutsideItems;
    public List<GameObject> AllItems;

    public ReactiveCollection<GameObject> Items = new ReactiveCollection<GameObject>();

    public AbsorbType Type;

    #region "Readonly" Properties
    public int Count
    {
        get
        {
            // Destroyed Unity objects compare equal to null, so they are skipped. For example,
            // three items with one destroyed gives 2. Each read walks the whole collection again.
            return Items.Where(x => x != null).Count();
        }
    }
    #endregion
}
