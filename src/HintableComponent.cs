using AlphaECS.Unity;
using UnityEngine;
/// <summary>
/// Hintable component.
/// </summary>
public class HintableComponent : ComponentBehaviour
{
}
