/*
 * Holds a reactive CurrentOccupant Transform and a list of waypoints that starts empty. It also
 * declares a serializable reactive property type so a PathComponent reference can be stored and
 * observed.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using System;
using System.Collections.Generic;

[Serializable]
public class PathComponentReactiveProperty : ReactiveProperty<PathComponent>
{
    public PathComponentReactiveProperty() { }
    public PathComponentReactiveProperty(PathComponent initialValue) : base(initialValue) { }
}

public class PathComponent : AlphaECS.Unity.ComponentBehaviour
{
    public TransformReactiveProperty CurrentOccupant;
    public List<WaypointComponent> Waypoints = new List<WaypointComponent>();
}
