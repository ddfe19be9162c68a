/*
 * Carries only a target GameObject, through a settable property.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class LineExitEvent
{
    public GameObject Target { get; set; }
}
