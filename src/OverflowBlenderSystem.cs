/*
 * Pairs blender and blender VFX entities and turns capacity overflow into a capped fill level plus
 * a tinted particle burst. CombineLatest runs the setup for each new pairing, giving it its own
 * CurrentCapacity subscription. Above a threshold that drops as speed rises, the excess leaves
 * TargetCapacity, CurrentCapacity is clamped, one particle object shows for a fixed duration and a
 * BlenderOverflowEvent is published.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class OverflowBlenderSystem : SystemBehaviour
{
	private IGroup BlenderEntities;
	private IGroup BlenderVFXEntities;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		BlenderEntities = CreateGroup(new Type[] { typeof(BlenderComponent) });
		BlenderVFXEntities = CreateGroup(new Type[] { typeof(BlenderVFXComponent) });
	}

	public override void OnEnable()
	{
		base.OnEnable();

		int liquidColorID = Shader.PropertyToID("_Color1");
		float duration = 2f;
		int criticalCondition = 4;

		BlenderEntities
			.OnAdd()
			.CombineLatest(BlenderVFXEntities.OnAdd(), (entity, vfxEntity) =>
			{
				CompositeDisposable disposer = new CompositeDisposable();
				BlenderComponent blenderComponent = entity.GetComponent<BlenderComponent>();
				BlenderVFXComponent vfxComponent = vfxEntity.GetComponent<BlenderVFXComponent>();
				int speedMultiplier = 200;
				int activeIndex = -1;

				Observable
					.TimerFrame(1)
					.Subscribe(_ =>
					{
						for (int i = 0; i < vfxComponent.overflowParticles.Length; i++)
						{
							vfxComponent.overflowParticles[i].SetActive(false);
						}
					})
					.AddTo(Disposer)
					.AddTo(vfxComponent.Disposer);

				blenderComponent.CurrentCapacity
					.DistinctUntilChanged()
					.Subscribe(x =>
					{
						int count = Mathf.FloorToInt(blenderComponent.OutsideFoodComponentCollection.Count + blenderComponent.Speed.Value);
						// With the multiplier of 200, a maxCapacity of 1000 at speed 2 overflows
						// above 600.
						float overflowThreshold = blenderComponent.maxCapacity - speedMultiplier * blenderComponent.Speed.Value;

						if (x > overflowThreshold)
						{
							// Clearing cancels the hide timer of an earlier overflow so it cannot
							// switch off the particle shown now.
							disposer.Clear();

							float overflowAmount = x - overflowThreshold;
							// The slot follows speed, e.g. 2.7 gives 1; once count reaches 4 it
							// follows count instead, one higher with the lid open, so count 5 open
							// gives 2.
							int index = Mathf.Clamp(Mathf.FloorToInt(blenderComponent.Speed.Value - 1), 0, 3);

							blenderComponent.TargetCapacity -= overflowAmount;
							// Writing the threshold back re-enters this handler with x equal to
							// the threshold, which is not above it, so nothing repeats.
							blenderComponent.CurrentCapacity.Value = overflowThreshold;

							if (count >= criticalCondition)
							{
								index = !blenderComponent.IsOpen.Value ? count - criticalCondition : count - criticalCondition + 1;
							}

							MinMaxGradient minMaxGradient = new MinMaxGradient(blenderComponent.liquidRenderer.sharedMaterial.GetColor(liquidColorID));
							vfxComponent.overflowParticles[index].GetComponent<ParticleColorComponent>().Color.Value = minMaxGradient;
							if (activeIndex >= 0 && activeIndex != index)
							{
								vfxComponent.overflowParticles[activeIndex].SetActive(false);
							}
							activeIndex = index;
							vfxComponent.overflowParticles[index].SetActive(true);
							base.EventSystem.Publish<BlenderOverflowEvent>(new BlenderOverflowEvent());

							Observable
								.Timer(TimeSpan.FromSeconds(duration))
								.Subscribe(_ =>
								{
									vfxComponent.overflowParticles[index].SetActive(false);
								})
								.AddTo(this.Disposer)
								.AddTo(blenderComponent.Disposer)
								.AddTo(vfxComponent.Disposer)
								.AddTo(disposer);
						}
					})
					.AddTo(Disposer)
					.AddTo(blenderComponent.Disposer)
					.AddTo(vfxComponent.Disposer);

				return true;
			})
			.Subscribe()
			.AddTo(this.Disposer);
	}
}
