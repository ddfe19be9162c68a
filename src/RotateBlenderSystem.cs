/*
 * Spins each blender's blade, and its liquid at half that rate, every frame while Speed is above
 * zero. Each distinct Speed clears the previous per-frame loop and starts one capturing the new
 * value, so zero stops rotation.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class RotateBlenderSystem : SystemBehaviour
{
	private IGroup BlenderEntities;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		BlenderEntities = CreateGroup(new Type[]
		{
			typeof(BlenderComponent)
		});
	}

	public override void OnEnable()
	{
		base.OnEnable();

		BlenderEntities
			.OnAdd()
			.Subscribe(entity =>
			{
				BlenderComponent blenderComponent = entity.GetComponent<BlenderComponent>();

				CompositeDisposable disposer = new CompositeDisposable();

				int speedMultiplier = 800;

				blenderComponent.Speed
					.DistinctUntilChanged()
					.Subscribe(v =>
					{
						disposer.Clear();

						Observable
							.EveryUpdate()
							.TakeWhile(_ => v > 0)
							.Subscribe(_ =>
							{
								// At speed 1 the blade turns 800 degrees per second about world Y
								// and the liquid 400.
								blenderComponent.bladeTransform.Rotate(new Vector3(0, speedMultiplier * v * Time.deltaTime, 0), Space.World);
								blenderComponent.liquidRenderer.transform.Rotate(new Vector3(0, speedMultiplier * v * Time.deltaTime * 0.5f, 0), Space.World);
							})
							.AddTo(this.Disposer)
							.AddTo(blenderComponent.Disposer)
							.AddTo(disposer);
					})
					.AddTo(this.Disposer)
					.AddTo(blenderComponent.Disposer);
			})
			.AddTo(this.Disposer);
	}
}
