using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Fridge camera component.
/// </summary>
public class FridgeCameraComponent : ComponentBehaviour
{
}
