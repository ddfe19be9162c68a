/*
 * Pairs a tool prefab with its BarbecueToolType. Also adds an AsString extension that looks each
 * tool type up in a fixed dictionary to get its name.
 */
using System.Collections.Generic;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using UnityEngine.Serialization;

/// <summary>
/// 用于添加烧烤工具
/// </summary>
public class BarbecueToolComponent : ComponentBehaviour
{
    [FormerlySerializedAs("toolPrefab")]
    public GameObject ToolPrefab;
    public BarbecueToolType ToolType;
}

/// <summary>
/// 方便调用
/// </summary>
public static class BarbecueToolUtilities
{
    #region AsString
    /// <summary>
    /// 转换Barbecue的类型为string
    /// </summary>
    readonly static Dictionary<BarbecueToolType, string> IDStringTable = new Dictionary<BarbecueToolType, string>
    {
        { BarbecueToolType.None, "None" },
        { BarbecueToolType.Plate, "Plate" },
        { BarbecueToolType.Grill, "Grill" },
        { BarbecueToolType.Skewer, "Skewer"}
    };

    public static string AsString(this BarbecueToolType value)
    {
        // Throws KeyNotFoundException for any value missing from the table, such as a cast
        // integer. None, Plate, Grill and Skewer all resolve.
        return IDStringTable[value];
    }
    #endregion
}
