/*
 * Component holding a single LayerMask and no behaviour of its own.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class CombineMeshComponent : AlphaECS.Unity.ComponentBehaviour
{
    public LayerMask layerMask;
}
