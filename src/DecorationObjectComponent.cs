/*
 * Describes a decoration object: its point, type, reactive state and prefab, the group it belongs
 * to, and a price; the inspector groups these under a Readonly header.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

public class DecorationObjectComponent : ComponentBehaviour
{
	[Header("Readonly")]
	public	DecorationPoint		Point;
	public	DecorationItemType	Type;
	public	DecorationStateReactiveProperty		State;
	public	GameObjectReactiveProperty			ItemPrefab;
	public	DecorationGroupComponent			Group;
	public	int									Price			= 0;
}
