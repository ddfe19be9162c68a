using AlphaECS.Unity;
using UnityEngine;

/// <summary>
/// Selects which heat type this pan switch stands for.
/// </summary>
public class SwitchPanComponent : ComponentBehaviour{
    // kind of heat

    public HeatType HeatType;
}
