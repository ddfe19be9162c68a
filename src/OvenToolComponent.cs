using AlphaECS.Unity;
using UnityEngine;
/// <summary>
/// Oven tool prefab component.
/// </summary>
public class OvenToolComponent : ComponentBehaviour
{
    /// <summary>
    /// The old lower-case name keeps existing references loading.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("toolPrefab")]
    public GameObject ToolPrefab;
}
