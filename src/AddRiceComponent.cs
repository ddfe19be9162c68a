using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Add rice component.
/// </summary>
public class AddRiceComponent : ComponentBehaviour
{
    /// <summary>
    /// Prefab spawned as added rice.
    /// </summary>
    public GameObject RicePrefab;
}
