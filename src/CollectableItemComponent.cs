/*
 * Describes a collectable: a particle prefab, a reactive collected flag, and a delay that defaults
 * to zero.
 */
using AlphaECS;
using AlphaECS.Unity;

using UnityEngine;

using UniRx;

public class CollectableItemComponent : ComponentBehaviour
{
	public	GameObject			CollectionParticlePrefab;
	public	BoolReactiveProperty	IsCollected;
	public	float				CollectionDelay	= 0.0f;
}
