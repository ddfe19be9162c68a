using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Pizza roller component.
/// </summary>
public class PizzaRollerComponent : ComponentBehaviour
{
	/// <summary>
	/// Separate transforms so rotation, position and scale can be animated independently.
	/// </summary>
	public Transform Rotation;
	public Transform Position;
	public Transform Scale;
}
