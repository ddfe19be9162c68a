/*
 * Holds a PhysicMaterial, a LayerMask and a Collider named TriggerArea, with no logic.
 */
using DG.Tweening;
using UnityEngine;
using AlphaECS.Unity;
using AlphaECS;

public class PhysicsMaterialEffectorComponent : AlphaECS.Unity.ComponentBehaviour
{
    public PhysicMaterial PhysicMaterial;
    public LayerMask Layers;
    public Collider TriggerArea;
}
