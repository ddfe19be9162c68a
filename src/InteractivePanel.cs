/*
 * Holds a list of interactive operations that starts empty and is hidden from the Inspector.
 */
using UnityEngine;
using AlphaECS.Unity;
using System.Collections.Generic;

public class InteractivePanel : ComponentBehaviour
{
    [HideInInspector]
    public List<InteractiveOperation> operations = new List<InteractiveOperation>();
}
