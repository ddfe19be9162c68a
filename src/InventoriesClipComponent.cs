using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// Inventory clip component.
/// </summary>
public class InventoriesClipComponent : ComponentBehaviour
{
	/// <summary>
	/// An empty array by default, so iteration over it is safe with no setup.
	/// </summary>
	public Transform[] Targets = new Transform[0];
}
