/*
 * Keeps audio listener views placed at the main camera. Cameras tagged MainCamera are recorded as
 * they join their group. Every frame, each listener entity copies that camera's position and
 * rotation onto its first view transform.
 */
using AlphaECS.Unity;
using UnityEngine;
using AlphaECS;
using UniRx.Triggers;
using UniRx;

public class AudioListenerSystem : SystemBehaviour
{
	private Group Cameras;
	private Group AudioListeners;
	private Camera MainCamera;
	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);
		Cameras = GroupFactory.WithPredicate((entity) => {
			// Group membership depends on the camera's tag, wrapped in a property created with a
			// fixed value.
			return new ReactiveProperty<bool>(entity.GetComponent<Camera>().tag == "MainCamera");
		}).Create(typeof(Camera));

		AudioListeners = GroupFactory.Create(typeof(AudioListener), typeof(ViewComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		Cameras.OnAdd().Subscribe(entity => {
			// The most recently added tagged camera wins.
			MainCamera = entity.GetComponent<Camera>();
		}).AddTo(Disposer);

		AudioListeners.OnAdd().Subscribe(entity => {
			var audioListener = entity.GetComponent<AudioListener>();
			var viewComponent = entity.GetComponent<ViewComponent>();
			Observable.EveryUpdate().Subscribe(_ => {
				// Skips frames until a main camera has been recorded.
				if (MainCamera == null) {
					return;
				}
				viewComponent.Transforms[0].position = MainCamera.transform.position;
				viewComponent.Transforms[0].rotation = MainCamera.transform.rotation;
			}).AddTo(Disposer).AddTo(viewComponent.Disposer);
		}).AddTo(Disposer);
	}


	public override void Dispose()
	{
		base.Dispose();
		// The groups built in Initialize are released along with the system.
		Cameras.Dispose();
		AudioListeners.Dispose();
	}
}
