using System.Collections.Generic;
using UnityEngine;
using AlphaECS.Unity;
using Random = UnityEngine.Random;

/// <summary>
/// Spots are spread by RaycastNum rays per spot, between RangeMin and RangeMax and within
/// RangeAngle.
/// </summary>
public class TableclothComponent : ComponentBehaviour
{
    public BoxCollider ConstrainArea;

    /// <summary>
    /// 用于褪色的特效
    /// </summary>
    public ParticleSystem CleanUpParticle;

    /// <summary>
    /// 油渍持久化元件
    /// </summary>
    public GameObject[] DirtySpotPrefabs;

    /// <summary>
    /// 油渍元件池
    /// </summary>
    public List<GameObject> DirtySpotsPool;

    /// <summary>
    /// 每一个油渍，随机的射线数量
    /// </summary>
    public int RaycastNum;
    // 油渍的随机范围
    public float RangeMin;
    /// <summary>
    /// RangeMin should not exceed RangeMax, or the random range is inverted.
    /// </summary>
    public float RangeMax;
    public float RangeAngle;

}
