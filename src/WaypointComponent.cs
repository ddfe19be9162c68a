/*
 * Holds a list of waypoint sequences that starts empty. It also declares a serializable reactive
 * property type so a WaypointComponent reference can be stored and observed.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

[Serializable]
public class WaypointComponentReactiveProperty : ReactiveProperty<WaypointComponent>
{
    public WaypointComponentReactiveProperty() { }
    public WaypointComponentReactiveProperty(WaypointComponent initialValue) : base(initialValue) { }
}

public class WaypointComponent : AlphaECS.Unity.ComponentBehaviour
{
    public List<WaypointSequence> Sequences = new List<WaypointSequence>();
}
