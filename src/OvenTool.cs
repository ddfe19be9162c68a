/*
 * Defines an oven tool component with its type, constraint box and smoke and oil particle arrays.
 * An AsString extension maps each tool type to its name.
 */
using System;
using System.Collections.Generic;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// 用于添加烤箱工具
/// </summary>
public class OvenTool : ComponentBehaviour
{
    public OvenToolType Type;
    public BoxCollider Constrain;
    /// <summary>
    /// Both arrays start empty rather than null, so loops over them need no null check.
    /// </summary>
    public ParticleSystem[] Smokes = new ParticleSystem[0];
    public ParticleSystem[] Oils = new ParticleSystem[0];
}

/// <summary>
/// 方便调用
/// </summary>
public static class OvenToolUtilities
{
    #region AsString
    /// <summary>
    /// 转换OvenTool的类型为string
    /// </summary>
    readonly static Dictionary<OvenToolType, string> IDStringTable = new Dictionary<OvenToolType, string>
    {
        { OvenToolType.None, "None" },
        { OvenToolType.Plate, "Plate" },
        { OvenToolType.Grill, "Grill" },
        { OvenToolType.Skewer, "Skewer"}
    };

    public static string AsString(this OvenToolType value)
    {
        // Throws KeyNotFoundException for any value outside None, Plate, Grill and Skewer.
        return IDStringTable[value];
    }
    #endregion
}
