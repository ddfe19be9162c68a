using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// Heat type component.
/// </summary>
public class HeatTypeComponent : ComponentBehaviour
{
    /// <summary>
    /// Must be assigned, because it is not created here.
    /// </summary>
    public HeatTypeReactiveProperty HeatType;

}
