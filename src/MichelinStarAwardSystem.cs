/*
 * Runs the star award sequence when the player's level has an award not yet seen. The sequence
 * raises a blocking flag and waits for a camera to settle on the table. It then swings the main
 * camera to the award view and moves the character to the award spot, publishing each stage as a
 * MichelinStarAwardEvent. Animation events from the upgrade then publish StarHit and BackToTable,
 * return the camera and restore the character. currentAmount, previousAmount, the saved pose and
 * IsBlocked are shared between these subscriptions and TryPlaySequence, so a sequence must set
 * them before FinishedUpgrade arrives.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class MichelinStarAwardSystem : SystemBehaviour
{
    #region Private (Variables)

    [Inject]
    GameDataSystem GameDataSystem;
    [Inject]
    StreamSystem StreamSystem;

    IGroup ZenleTixs;
    /// <summary>
    /// Holds only the camera waits of the current sequence, so a new sequence can cancel a pending
    /// one without touching the system's other subscriptions.
    /// </summary>
    CompositeDisposable sequenceDisposer = new CompositeDisposable();

    int currentAmount;
    /// <summary>
    /// Level the sequence last ran or was skipped at; TryPlaySequence plays only while this differs
    /// from currentAmount.
    /// </summary>
    int previousAmount = 0;

    Vector3 previousPosition;
    Quaternion previousRotation;

    /// <summary>
    /// Flag handed to the running sequence: set true when it starts and false once the character is
    /// back at the table.
    /// </summary>
    BoolReactiveProperty IsBlocked;

    #endregion

    #region Public

    public CameraComponent MainCamera;
    public CameraTarget MichelinStarAwardTarget;
    public CameraTarget TableTarget;
    public Transform ZenleTixMichelinStarAwardTransform;
    #endregion

    #region SystemBehaviour

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        ZenleTixs = CreateGroup(typeof(MichelinStarComponent), typeof(UniformComponent), typeof(Animator), typeof(ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        currentAmount = GameDataSystem.PlayerLevel.Value;
        // A level whose award is already recorded counts as handled, so TryPlaySequence plays
        // nothing for it. At level 0 with no record, previousAmount is already 0, so nothing plays
        // either.
        if (GameDataSystem.AwardsSeen.Contains(currentAmount))
        {
            previousAmount = currentAmount;
        }

        GameDataSystem.PlayerLevel
            .DistinctUntilChanged()
            .Subscribe(level =>
            {
                currentAmount = level;
            })
            .AddTo(Disposer);

        ZenleTixs.OnAdd()
            .Subscribe(entity =>
            {
                Animator animator = entity.GetComponent<Animator>();

				ViewComponent viewComponent = entity.GetComponent<ViewComponent>();

				if (!GameDataSystem.AwardsSeen.Contains(currentAmount))
				{
					// An unseen award on entry is tried 60 frames later, with a flag of its own
					// that nothing else watches.
					Observable.TimerFrame(60)
						.Subscribe(_ => TryPlaySequence(viewComponent, new BoolReactiveProperty(false)))
						.AddTo(Disposer);
				}

				// Each finished meal retries, but the sequence plays only if the level changed
				// since the last attempt.
				EventSystem
					.OnEvent<FinishedEatingMealEvent>()
                    .Subscribe(evt => TryPlaySequence(viewComponent,evt.IsBlocked))
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);
                
                // Example: a table Delay of 0.5 and a Duration of 2 give 0.5 + 1 = 1.5 seconds,
                // halfway through the camera's move back.
                TimeSpan cameraTransitionDelay = TimeSpan.FromSeconds(TableTarget.SequenceOptions.Delay + TableTarget.SequenceOptions.Duration * 0.5F);

                EventSystem
                    .OnEvent<AnimationEventProxy>()
                    .Subscribe(evt =>
                    {
                        if (string.IsNullOrEmpty(evt.AnimationEvent.stringParameter))
                        {
                            return;
                        }

                        if (evt.AnimationEvent.stringParameter == "StarHit")
                        {
                            EventSystem.Publish(new MichelinStarAwardEvent(AwardProgress.StarHit));
                            return;
                        }

                        if (evt.AnimationEvent.stringParameter == "FinishedUpgrade")
                        {
							EventSystem.Publish(new MichelinStarAwardEvent(AwardProgress.BackToTable));
							
                            MainCamera.CameraTarget.Value = TableTarget;

                            Observable
                                .Timer(cameraTransitionDelay)
                                .FirstOrDefault()
                                .Subscribe(_ => 
                                {
                                    // set Panda back to table
                                    viewComponent.Transforms[0].position = previousPosition;
                                    viewComponent.Transforms[0].rotation = previousRotation;

                                    // IsBlocked is still null if no sequence has started since the
                                    // system was created.
                                    if (IsBlocked != null)
                                    {
                                        IsBlocked.Value = false;
                                    }
                                })
                                .AddTo(Disposer)
                                .AddTo(viewComponent.Disposer);
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);
            })
            .AddTo(Disposer);
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Starts the sequence only when the level changed since the last call, then records the level
    /// either way, so repeated calls at one level play it at most once.
    /// </summary>
    private void TryPlaySequence(ViewComponent viewComponent,BoolReactiveProperty isBlocked)
    {
		if (previousAmount != currentAmount)
		{
			sequenceDisposer.Clear();

			IsBlocked = isBlocked;
			IsBlocked.Value = true;

			EventSystem.Publish(new MichelinStarAwardEvent(AwardProgress.WaitingForTable));
            // The award is marked as seen before any camera moves, so a later OnEnable will not
            // replay it even if this sequence is cut short.
            GameDataSystem.AwardsSeen.Add(currentAmount);

			StreamSystem.CameraStream
				.Where(cc => (cc.State.Value == CameraState.Idle && cc.CameraTarget.Value.Type == CameraTargetTag.Table))
				.FirstOrDefault()
				.Subscribe(_ =>
				{
					EventSystem.Publish(new MichelinStarAwardEvent(AwardProgress.UIExplosion));
					MainCamera.CameraTarget.Value = MichelinStarAwardTarget;
					// Second wait: once the main camera is idle on the award target, the upgrade
					// stage is published and the character is moved.
					MainCamera.State
						.Where(state => state == CameraState.Idle)
						.FirstOrDefault()
						.Subscribe(_1 =>
						{
							// play amount +1 animation
							EventSystem.Publish(new MichelinStarAwardEvent(AwardProgress.UpgradingPanda));

							// The pose is saved just before the move, so the FinishedUpgrade
							// handler can put it back.
							previousPosition = viewComponent.Transforms[0].position;
							viewComponent.Transforms[0].position = ZenleTixMichelinStarAwardTransform.position;

							previousRotation = viewComponent.Transforms[0].rotation;
							viewComponent.Transforms[0].rotation = ZenleTixMichelinStarAwardTransform.rotation;
						})
						.AddTo(Disposer)
						.AddTo(viewComponent.Disposer)
						.AddTo(sequenceDisposer);

				})
				.AddTo(Disposer)
				.AddTo(sequenceDisposer);
		}

		previousAmount = currentAmount;
	}

    #endregion
}
