/*
 * Holds a stove Transform, a list of heaters that starts empty, and a reactive reference to the
 * current heater.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using System.Collections.Generic;

public class StoveUserComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Transform Stove;
    public List<HeaterComponent> Heaters = new List<HeaterComponent>();
    public HeaterComponentReactiveProperty CurrentHeater = new HeaterComponentReactiveProperty();
}
