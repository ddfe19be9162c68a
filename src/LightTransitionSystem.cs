/*
 * Once the camera is ready, each change of its camera target starts a light transition. The
 * transition is built by the first LightTarget whose tags contain the target's type. The returned
 * tween sequence is stored and handed to the next GetSequence call, so the delegate receives the
 * previous sequence.
 */
using System.Linq;
using UnityEngine;
using AlphaECS.Unity;
using AlphaECS;
using Zenject;
using UniRx;
using DG.Tweening;

public class LightTransitionSystem : SystemBehaviour
{
	public EntityBehaviour DirectionalLight = null;
	private IGroup LightTargets = null;
	private Sequence Sequence = null;

	[Inject] StreamSystem StreamSystem { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		LightTargets = CreateGroup(typeof(LightTarget));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		StreamSystem.CameraReady.Subscribe(entity =>
		{
			var cameraComponent = entity.GetComponent<CameraComponent>();
			CameraTarget previousCameraTarget = null;
			cameraComponent.CameraTarget.DistinctUntilChanged().Subscribe(target =>
			{
				if (target == previousCameraTarget) { return; }

				var lightTargetEntity = LightTargets.Entities.Where(e => e.GetComponent<LightTarget>().CameraTargetTag.Contains(target.Type)).FirstOrDefault();
				if (lightTargetEntity == null) { return; }
				var lightTargetComponent = lightTargetEntity.GetComponent<LightTarget>();
				// Target delay and duration are added onto the light target's stored options, so
				// they build up each time this light target is chosen: a stored delay of 1 plus
				// 0.5 gives 1.5, then 2.0 the next time.
				lightTargetComponent.SequenceOptions.Delay = lightTargetComponent.SequenceOptions.Delay + target.SequenceOptions.Delay;
				lightTargetComponent.SequenceOptions.Duration = lightTargetComponent.SequenceOptions.Duration + target.SequenceOptions.Duration;

				Sequence = lightTargetComponent.SequenceDelegate.GetSequence(this, Sequence, DirectionalLight.Entity, lightTargetEntity, target.SequenceOptions);
				previousCameraTarget = target;

			}).AddTo(Disposer).AddTo(cameraComponent.Disposer);
		}).AddTo(Disposer);
	}
}
