using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Reset dish component.
/// </summary>
public class ResetDishComponent : ComponentBehaviour
{

}
