/*
 * Wraps one AlphaECS entity reference, given at construction, in a public field so it can be
 * passed along.
 */
using AlphaECS;
using UnityEngine;

public class CachedIngredientInstantiateEvent
{
	public IEntity Entity;

	public CachedIngredientInstantiateEvent(IEntity entity)
	{
		Entity = entity;
	}
}
