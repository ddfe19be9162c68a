/*
 * Adds each EdgeColliderComponent to its Group's collection when its entity joins the group.
 * Components without a Group are skipped, and the Contains check stops an entity that is added
 * again from creating a duplicate entry.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class EdgeColliderGroupSystem : SystemBehaviour
{
	public Color ColliderColor = new UnityEngine.Color(1, 1, 1, 1);

	IGroup EdgeColliderEntities;

	public EdgeColliderGroupSystem () {}

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		EdgeColliderEntities = CreateGroup(
			typeof(EdgeColliderComponent)
		);
	}

	public override void OnEnable ()
	{
		base.OnEnable();

		// Init group
		EdgeColliderEntities
			.OnAdd()
			.Subscribe(
				entity =>
				{
					EdgeColliderComponent collider = entity.GetComponent<EdgeColliderComponent>();

					if(collider.Group != null && !collider.Group.collection.Contains(collider))
					{
						collider.Group.collection.Add(collider);
					}
				}
			)
			.AddTo(Disposer);
	}
}
