/*
 * Groups decoration prefabs for one point and type, and holds a reactive ReleasedObject shown
 * under an inspector header labelled Readonly.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

public class DecorationGroupComponent : ComponentBehaviour
{
	public	DecorationPoint						Point;
	public	DecorationItemType					Type;
	public	GameObject[]						ItemPrefabs;
	[Header("Readonly")]
	public	DecorationObjectReactiveProperty	ReleasedObject;
}
