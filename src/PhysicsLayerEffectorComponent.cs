/*
 * Component that holds a single LayerMask named Layers.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;

public class PhysicsLayerEffectorComponent : AlphaECS.Unity.ComponentBehaviour
{
    public LayerMask Layers;
}
