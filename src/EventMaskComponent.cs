using UnityEngine;
using AlphaECS.Unity;
using System.Collections.Generic;
/// <summary>
/// Event mask component.
/// </summary>
public class EventMaskComponent : ComponentBehaviour
{
    /// <summary>
    /// Masks checked when events are filtered.
    /// </summary>
    public List<EventMask> Masks = new List<EventMask>();
}
