using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Clear dish component.
/// </summary>
public class ClearDishComponent : ComponentBehaviour
{

}
