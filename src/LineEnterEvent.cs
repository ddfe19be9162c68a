/*
 * Carries a target GameObject and a CanSlice flag through settable properties.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class LineEnterEvent
{
    public GameObject Target { get; set; }
    public bool CanSlice { get; set; }
}
