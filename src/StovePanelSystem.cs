/*
 * Turns on the stove panel and its container when the camera comes to rest on the stove during
 * step 2. The two toggles, fetched by name, are combined with each added camera, and every
 * combination watches that camera's state.
 */
using System;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class StovePanelSystem : SystemBehaviour
{
	[Inject]
	public CameraEntities CameraEntities { get; set;}
	[Inject]
	public StageToggleEntities StageToggleEntities { get; set; }
	[Inject]
	public StageNavigationEntities StageNavigationEntities { get; set; }

	private IObservable<StageToggle> StovePanel;
	private IObservable<StageToggle> StovePanelContainer;

	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
	}

	public override void OnEnable()
	{
		base.OnEnable();

		StovePanel = StageToggleEntities.GetStageToggleAsync("StovePanel", true);
		StovePanelContainer = StageToggleEntities.GetStageToggleAsync("StovePanel/Container", true);
		
		//cutscene just finished
		StovePanel.CombineLatest(StovePanelContainer, CameraEntities.OnAdd(), (panel, container, camera) =>
		{
			var cameraComponent = camera.GetComponent<CameraComponent>();
			
			cameraComponent.State.DistinctUntilChanged().Select(state =>
			{
				// Step and target are read only when the state changes, so reaching step 2 while
				// already idle at the stove waits for the next state change.
				if (StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2 && state == CameraState.Idle && cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Stove)
				{
					return true;
				}
				return false;
			}).Where(result => result == true).Subscribe(_ =>
			{
				panel.IsOn = true;
				container.IsOn = true;
			}).AddTo(Disposer).AddTo(panel.Disposer).AddTo(container.Disposer);

			// The result is unused; the empty Subscribe only starts the combined stream.
			return true;
		}).Subscribe().AddTo(Disposer);
	}
}
