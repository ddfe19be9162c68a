/*
 * Turns cleaning interactions into AudioEvents. Starting to drag a dirty plate plays a pick sound,
 * a plate leaving DirtyPlates plays an apply sound, and dragging a sponge plays the sponge sound
 * and stops it after the drag pauses.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;


public class CleaningAudioSystem : SystemBehaviour
{
	[Inject]
	DirtyPlates DirtyPlates;

	IGroup sponges;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		sponges = CreateGroup(new[] {
			typeof(SpongeComponent),
			typeof(ViewComponent)
		});
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Each plate added to the group gets its own begin-drag subscription, disposed with the
		// plate or with this system.
		DirtyPlates.OnAdd().Subscribe(dp =>
		{
			var plate = dp.GetComponent<SimplePlateComponent>();
			plate.OnBeginDragAsObservable().Subscribe(opd =>
			{
				 EventSystem.Publish(new AudioEvent { EventName = "cleaning/pick/plate", Options = new AudioOptions { PlayType = PlayType.Play } });
			}).AddTo(Disposer).AddTo(plate.Disposer);
		}).AddTo(Disposer);

		DirtyPlates.OnRemove().Subscribe(_ =>
		{
			EventSystem.Publish(new AudioEvent { EventName = "cleaning/apply/plate", Options = new AudioOptions { PlayType = PlayType.Play } });
		}).AddTo(Disposer);

		sponges.OnAdd().Subscribe(s =>
		{
			var view = s.GetComponent<ViewComponent>();
			var spongeTransform = view.Transforms[0];

			// Apply Sponge
			spongeTransform.OnDragAsObservable().ThrottleFirst(System.TimeSpan.FromSeconds(1)).Subscribe(_ =>
			{
				// ThrottleFirst lets the first drag event through and drops the rest for one
				// second, so continuous dragging republishes Play at most once per second.
				EventSystem.Publish(new AudioEvent { EventName = "cleaning/apply/sponge", Options = new AudioOptions { PlayType = PlayType.Play } });
			}).AddTo(Disposer).AddTo(view.Disposer);

			// Stop Sponge
			spongeTransform.OnDragAsObservable().Throttle(StaticVariables.TS_0_5).Subscribe(e =>
			{
				// Throttle publishes Stop only after drag events have paused for the
				// StaticVariables.TS_0_5 span.
				EventSystem.Publish(new AudioEvent { EventName = "cleaning/apply/sponge", Options = new AudioOptions { PlayType = PlayType.Stop } });
			}).AddTo(Disposer);
		}).AddTo(Disposer);
	}

	public override void OnDisable()
	{
		base.OnDisable();
	}
}
