/*
 * Component holding a start point and an end point as settable Vector3 properties.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;

public class LineComponent : AlphaECS.Unity.ComponentBehaviour {
    public Vector3 Start { get; set; }
    public Vector3 End { get; set; }
}
