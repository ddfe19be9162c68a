/*
 * Component holding delay, interval, parameter name and range settings, with no logic here.
 */
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

public class ParameterRandomizer : ComponentBehaviour
{
    public float Delay;
    public float Interval = 1.0f;
    public string ParameterName;
    public RangedInt Range;
}
