/*
 * Holds the blade prefab reference and has no behaviour.
 */
using AlphaECS.Unity;
using UnityEngine;

public class BladeComponent : ComponentBehaviour
{
    public GameObject BladePrefab;
}
