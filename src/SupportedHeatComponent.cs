/*
 * Lists supported heat types and starts as an empty array rather than null.
 */
using AlphaECS.Unity;
using UnityEngine;
public class SupportedHeatComponent : ComponentBehaviour
{
    /// <summary>
    /// 用于判断可以加热的方法
    /// </summary>
    public HeatType[] heatTypes = new HeatType[0];
}
