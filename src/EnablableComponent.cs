/*
 * Holds an enablable preference and a list of animators that starts empty.
 */
using AlphaECS.Unity;
using UnityEngine;
using System.Collections.Generic;

public class EnablableComponent : ComponentBehaviour
{
    public EnablablePreference Preference;
    public List<Animator> Animators = new List<Animator>();
}
