using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Rice component.
/// </summary>
public class RiceComponent : ComponentBehaviour
{
}
