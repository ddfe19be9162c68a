/*
 * Records which ContainerType a condiment entity uses.
 */
using AlphaECS;
using AlphaECS.Unity;

using UnityEngine;

public class CondimentComponent : ComponentBehaviour
{
	public	ContainerType	ContainerType;
}
