/*
 * Holds an anchor Transform, three per-axis RangedFloat spreads that are marked MinMaxRange(-1, 1)
 * and start at zero width, and a Radius that defaults to -1.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using DG.Tweening;

public class InputAnchorComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Transform InputAnchor;
    [MinMaxRange(-1f, 1f)]
    public RangedFloat SpreadX = new RangedFloat(0, 0);
    [MinMaxRange(-1f, 1f)]
    public RangedFloat SpreadY = new RangedFloat(0, 0);
    [MinMaxRange(-1f, 1f)]
    public RangedFloat SpreadZ = new RangedFloat(0, 0);
    public float Radius = -1f;
}
