/*
 * Drives each pot's water from temperature, progression events and the camera target. For every
 * pot water entity with a water object, temperature scales wave height and speed. Each progression
 * event restores the start volume. Each camera's target switches the water into shape-change mode
 * at the sink and back to temperature-driven waves at the stove.
 */
using AlphaECS.Unity;
using UniRx;
using Zenject;
using UnityEngine;

public class PotWaterSystem : SystemBehaviour
{
	[Inject]
	public StreamSystem StreamSystem { get; set; }
	[Inject]
	public CameraEntities CameraEntities { get; set; }

	private AlphaECS.IGroup PotWaters;

	private int FlowSpeedHash;
	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		PotWaters = CreateGroup(typeof(PotWaterComponent));

		FlowSpeedHash = Shader.PropertyToID("_FlowSpeed");
	}

	public override void OnEnable()
	{
		base.OnEnable();

		PotWaters.OnAdd().Subscribe(entity =>
		{
			var potWater = entity.GetComponent<PotWaterComponent>();

			// Without a water object the entity gets no subscriptions.
			if (potWater.Water == null) return;

			//Temperature
			potWater.Temperature.Temperature.DistinctUntilChanged().Where(_ => !potWater.Water.ShapeChangeAvailable).Subscribe(temperature =>
			{
				// Linear: a temperature of 50 with a maximum of 100 gives half the maximum wave
				// height and speed.
				var t = temperature / potWater.Temperature.MaxTemperature;

				potWater.Water.WaveHeight.Value = potWater.Water.MaxWaveHeight * t;
				potWater.Water.WaveSpeed = potWater.Water.MaxWaveSpeed * t;
			}).AddTo(Disposer).AddTo(potWater.Disposer);

			//Reset
			StreamSystem.ProgressionStream.Subscribe(_ =>
			{
				potWater.Water.Volume.Value = potWater.WaterStartVolume;
			}).AddTo(Disposer).AddTo(potWater.Disposer);

			// Every camera entity that is added subscribes once for each pot water.
			CameraEntities.OnAdd().Subscribe(nestedCameraEntity =>
			{
				var camera = nestedCameraEntity.GetComponent<CameraComponent>();

				camera.CameraTarget.DistinctUntilChanged().Subscribe(_ =>
				{
					if (camera.CameraTarget.Value.Type == CameraTargetTag.Sink)
					{
						potWater.Water.ShapeChangeAvailable = true;

						potWater.Water.RotateSpeed.Value = 0;
						potWater.Water.WaveHeight.Value = 0;
					}
					else if (camera.CameraTarget.Value.Type == CameraTargetTag.Stove)
					{
						potWater.Water.ShapeChangeAvailable = false;
					}
				}).AddTo(Disposer).AddTo(potWater.Disposer);
			}).AddTo(Disposer).AddTo(potWater.Disposer);
		}).AddTo(Disposer);
	}
}
