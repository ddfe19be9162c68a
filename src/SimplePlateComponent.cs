using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// 盘子的元件，不可调整的高度，由于网格合并问题
/// </summary>
public class SimplePlateComponent : ComponentBehaviour // for combining meshes
{
    /// <summary>
    /// One plate part whose mesh is merged into the plate.
    /// </summary>
    public MeshRenderer MeshRenderer;
    public MeshFilter MeshFilter;
}
