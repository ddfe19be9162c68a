/*
 * Moves each entity that has a MovableComponent towards whichever MovableTargetComponent is
 * assigned to it, using a tween sequence built by the target. Each entity keeps its last target in
 * a closure. A new target kills the running sequence before the next is built, and destroying the
 * component kills it too. Killing completes the sequence first when the last target's options set
 * CompleteOnKill.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class MovableSystem : SystemBehaviour
{
	#region Private Instances

	private IGroup Movables;

	#endregion

	#region SystemBehaviour

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		Movables = CreateGroup(typeof(MovableComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Register Movables
		Movables
			.OnAdd()
			.Subscribe(entity =>
			{
				MovableComponent movableComponent = entity.GetComponent<MovableComponent>();
				Rigidbody rigidBody = entity.HasComponent<Rigidbody>() ? entity.GetComponent<Rigidbody>() : null;

				Vector3 startingPosition = movableComponent.transform.position;
				Vector3 startingRotation = movableComponent.transform.eulerAngles;

				bool startsKinematic = rigidBody != null && rigidBody.isKinematic;

				// Shared by this entity's destroy and target handlers only; each registered entity
				// has its own.
				MovableTargetComponent previousTarget = null;

				movableComponent
					.OnDestroyAsObservable()
					.Where(_ => movableComponent.Sequence != null)
					.Subscribe(_ => 
                    {
                        // With no target recorded there are no options to consult, so the sequence
                        // is killed without completing.
                        if (previousTarget != null)
                        {
                            movableComponent.Sequence.Kill(previousTarget.SequenceOptions.CompleteOnKill);
                        }
                        else
                        {
                            movableComponent.Sequence.Kill();
                        }
                    })
					.AddTo(Disposer);
				
				movableComponent.MovableTarget
					.DistinctUntilChanged()
					.Subscribe(target =>
					{
						if (target == null)
						{
							return;
						}

						// Catches a target that returns after a null: A, null, A passes
						// DistinctUntilChanged, but previousTarget is still A, so the second A is
						// ignored.
						if (target == previousTarget)
						{
							return;
						}

						// Stop Sequence
						if (movableComponent.Sequence != null && previousTarget != null)
						{
							movableComponent.Sequence.Kill(previousTarget.SequenceOptions.CompleteOnKill);
						}

						// The target must carry an EntityBehaviour. Its entity and the old
						// sequence go to the target's delegate, whose returned sequence replaces
						// the stored one.
						IEntity targetEntity = target.GetComponent<EntityBehaviour>().Entity;
						movableComponent.Sequence = target.SequenceDelegate.GetSequence(
							this,
							movableComponent.Sequence,
							entity,
							targetEntity, 
							target.SequenceOptions
						);

						previousTarget = target;
					})
					.AddTo(Disposer)
					.AddTo(movableComponent.Disposer);
			})
			.AddTo(Disposer);
    }
    #endregion
}
