/*
 * Holds a SimpleMesh marked NonSerialized, so Unity does not save it with the scene or prefab.
 */
using AlphaECS;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using AlphaECS.Unity;

public class ShapeComponent : AlphaECS.Unity.ComponentBehaviour
{
    [NonSerialized]
    public SimpleMesh ShapeMesh;
}
