/*
 * Holds the plate's mesh renderer and filter, a simple plate prefab and a list of simple plate
 * components, which starts empty.
 */
using System.Collections.Generic;
using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// 盘子的组件，相对复杂的需要将食物保存到盘子中
/// 合并为一个网格
/// </summary>
public class PlateComponent : ComponentBehaviour
{
    public MeshRenderer MeshRenderer;
    public MeshFilter MeshFilter;

    public GameObject SimplePlatePrefab;
    /// <summary>
    /// 简单盘子列表
    /// 存储买办盘子
    /// </summary>
    public List<SimplePlateComponent> SimplePlates = new List<SimplePlateComponent>();
}
