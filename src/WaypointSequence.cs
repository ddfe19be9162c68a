/*
 * Base for asset-defined waypoint steps that build a DOTween sequence for a walker entity.
 */
using AlphaECS;
using DG.Tweening;
using System;
using UnityEngine;

[Serializable]
public abstract class WaypointSequence : ScriptableObject
{
    public abstract Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target);

}
