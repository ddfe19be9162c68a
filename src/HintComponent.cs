/*
 * Holds a list of hint preferences and nothing else.
 */
using UnityEngine;
using AlphaECS.Unity;
using System.Collections.Generic;

public class HintComponent : ComponentBehaviour
{
    public List<HintPreference> Preferences;
}
