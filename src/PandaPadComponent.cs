using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Panda pad component.
/// </summary>
public class PandaPadComponent : ComponentBehaviour
{
}
