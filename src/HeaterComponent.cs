/*
 * Declares a serializable reactive HeatType property and a heater component. The heater holds
 * supported types, current type, heat geometry, intensity and related references. An AsString
 * extension maps each heat type to its name.
 */
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using System;
using System.Collections.Generic;

/// <summary>
/// This concrete [Serializable] subclass lets the HeatType field on HeaterComponent be saved and
/// edited in the inspector.
/// </summary>
[Serializable]
public class HeatTypeReactiveProperty : ReactiveProperty<HeatType>
{
    public HeatTypeReactiveProperty()
    {
    }
    public HeatTypeReactiveProperty(HeatType initialValue)
        : base(initialValue)
    {
    }
}

public class HeaterComponent : ComponentBehaviour
{
    /// <summary>
    /// 用于管理热介质的种类
    /// </summary>
    public HeatType[] SupportedHeatTypes;
   
    /// <summary>
    /// 用于表示热介质的种类,通过火焰或者隔水加热
    /// </summary>
    public HeatTypeReactiveProperty HeatType = new HeatTypeReactiveProperty();

    /// <summary>
    /// 触发热的距离
    /// </summary>
    public float HeatDistance = 0;
    /// <summary>
    /// Keeps values saved under HeatDirection when HeatOrigin is loaded.
    /// </summary>
    [FormerlySerializedAs("HeatDirection")]
    public Transform HeatOrigin;
    

    public float HeatInterval;
    public float HeatRadius;
    public float HeatConductivity;
    public float HeatDepth = 0.01f;
    /// <summary>
    /// 热的强度
    /// </summary>
    public FloatReactiveProperty HeatIntensity = new FloatReactiveProperty();

    
    public TransformReactiveProperty HeatSource;
    public Transform FirePlane;
    public AbsorbComponent[] Absorbs;
}

public static class HeatTypeUtilities
{
    #region AsString
    readonly static Dictionary<HeatType, string> IDStringTable = new Dictionary<HeatType, string>
    {
        { global::HeatType.None, "None" },
        { global::HeatType.Boil, "Boil" },
        { global::HeatType.Fry, "Fry" },
        { global::HeatType.Steam, "Steam" },
        { global::HeatType.Deepfry, "Deepfry" },
        { global::HeatType.DeepfryPot, "DeepfryPot" },
        { global::HeatType.Grill, "Grill" }
    };

    public static string AsString(this HeatType value)
    {
        // Throws KeyNotFoundException for a HeatType value missing from the table. The seven
        // listed values, None through Grill, all resolve.
        return IDStringTable[value];
    }
    #endregion
}
